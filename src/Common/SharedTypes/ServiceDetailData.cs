/*
 * Data holder pairing a text id with its detail text.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class ServiceDetailData
    {
        public int idtexto { get; set; } 

        public string detalle { get; set; }
    }
}
