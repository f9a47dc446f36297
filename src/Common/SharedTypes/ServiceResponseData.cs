/*
 * Status reply from the service; VelService counts only a respuesta of 1 as success.
 */
using System;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class ServiceResponseData
    {
        public int? respuesta { get; set; }

        public string descripcion { get; set; }
    }
}
