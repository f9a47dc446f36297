/*
 * Data holder pairing a filter id with its filter text.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class FilterData
    {
        public int idfiltro { get; set; }

        public string filtro { get; set; }
    }
}
