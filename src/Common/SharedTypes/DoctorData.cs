/*
 * Doctor record with id and names; the vet lookup in VelService returns one of these.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class DoctorData
    {
        public long idmedico { get; set; } 

        public string nombre { get; set; }

        public string apellido { get; set; }
    }
}
