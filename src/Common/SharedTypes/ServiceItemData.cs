/*
 * Data holder pairing a submenu text id with its label.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class ServiceItemData
    {
        public int idsubmenutexto { get; set; } 

        public string submenutexto { get; set; }
    }
}
