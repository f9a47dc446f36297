/*
 * Data holder for a menu entry: numeric id, label and a nullable submenu flag.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class CatalogData
    {
        public int idmenu { get; set; } 

        public string menu { get; set; }

        public short? tienesubmenu { get; set; }
    }
}
