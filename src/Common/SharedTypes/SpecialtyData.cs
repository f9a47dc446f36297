/*
 * Specialty record with a long id and a name, as returned by the specialty listing.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class SpecialtyData
    {
        public long idespecialidad { get; set; }

        public string especialidad { get; set; }
    }
}
