/*
 * Data holder pairing a submenu id with its display name.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class CatalogItemData
    {
        public int idsubmenu { get; set; } 

        public string nombresubmenu { get; set; }
    }
}
