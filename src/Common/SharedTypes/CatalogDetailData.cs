/*
 * Data holder pairing a detail id with its detail text.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class CatalogDetailData
    {
        public int iddetalle { get; set; } 

        public string detalle { get; set; }
    }
}
