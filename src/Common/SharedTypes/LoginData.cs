/*
 * Carries a signed-in client's profile: an optional parent client id, module string, call timeout,
 * contact data and terms flags. The birth date is kept as text in fechanac and is parsed again on
 * every read of FechaNacimiento.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class LoginData
    {
        public long idcliente { get; set; }

        public long? idclientepadre { get; set; }

        public string nombre { get; set; }

        public string apellido { get; set; }

        public string documento { get; set; }

        public string idmodulos { get; set; }

        public int? timeoutllamada { get; set; }

        public DateTime timestamp { get; set; }

        public int? idcallcenter { get; set; }

        public short? aceptoterminos { get; set; }

        public string email { get; set; }

        public string telefono { get; set; }

        public int? genero { get; set; }

        public string fechanac { get; set; }

        public string LoginAppVersion { get; set; }

        public short? aceptafamiliares { get; set; }

        public List<int> AvailableServices { get; set; }

        /// <summary>
        /// Starts AvailableServices as an empty list, so code can add to it or loop over it without
        /// a null check unless it is later set to null.
        /// </summary>
        public LoginData()
        {
            this.AvailableServices = new List<int>();
        }

        /// <summary>
        /// Parses fechanac with the exact pattern yyyy-MM-ddTHH:mm:ss in the invariant culture, so
        /// "1990-04-21T00:00:00" gives 21 April 1990 at midnight. A blank value gives null, and so
        /// does a value with fractional seconds, an offset or any other shape, because the bare
        /// catch swallows the parse error.
        /// </summary>
        public DateTime? FechaNacimiento
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.fechanac))
                {
                    return null;
                }

                try
                {
                    return DateTime.ParseExact(this.fechanac, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
