using System;

namespace GaldeRix
{
    /// <summary>
    /// Every server address the app calls. When the environment variable GALDERIX_SERVER is set
    /// (for example http://127.0.0.1:5080), an address scheme://host/path becomes
    /// $GALDERIX_SERVER/host/path; unset, the addresses stay as written.
    /// </summary>
    public static class Constants
    {
        public static readonly string EmergencyAppUrl = ServerUrl("https://api.emergencyapp.example");
        public static readonly string PetDataUrl = ServerUrl("https://mobileapps.petdata.example");
        public static readonly string VetCallsUrl = ServerUrl("https://vetcalls.example/adm");
        public static readonly string WebRTCSessionUrl = ServerUrl("http://webrtcserver.example/webrtc/createsession");
        public static readonly string CallingDoctorHubUrl = ServerUrl("https://calling-doctor.example/signalr");
        public static readonly string VetCallsHubUrl = ServerUrl("https://vet-calls.example/signalr");
        public static readonly string BienestarHubUrl = ServerUrl("https://llamandoaldoctor.example/signalr");

        // MEL (online doctor) and Bienestar (wellness) backends.
        public static readonly string ApiUrl = ServerUrl("https://calling-doctor.example/adm");
        public static readonly string BienestarApiUrl = ServerUrl("https://llamandoaldoctor.example/adm");

        public const string MelSpecialtyListServiceRelativeUrl = "/wsservicios.aspx?funcion=listadoespecialidades";
        public const string MelSpecialtyListServiceTemplate = "/wsservicios.aspx?funcion=listadoespecialidades&idprograma={idprograma}";
        public const string MelSpecialtyAvailableDoctorServiceTemplate = "/wsservicios.aspx?funcion=medicodisponible&idespecialidad={idespecialidad}";
        public const string MelSpecialtyAvailableTestDoctorServiceParameter = "&test=1";
        public const string MedicoEnLineaCallRateServiceTemplate = "/wsservicios.aspx?funcion=calificarllamada&idllamada={idllamada}&calificacion={calificacion}";
        public const string MedicoEnLineaLogServiceTemplate = "/wsservicios.aspx?postkey={postkey}&funcion=altalog&idclienteidprograma={idclienteidprograma}&idprograma={idprograma}&documento={documento}&apellidocliente={apellidocliente}&nombrecliente={nombrecliente}&reason={reason}&idespecialidad={idespecialidad}&idtipolog={idtipolog}";
        public const string MedicoEnLineaLogServiceKey = "POSTKEY_PLACEHOLDER";

        public const string OpenTokApiKey = "OPENTOK_API_KEY";

        /// <summary>
        /// Points an address at GALDERIX_SERVER when that variable is set.
        /// </summary>
        public static string ServerUrl(string address)
        {
            string server = Environment.GetEnvironmentVariable("GALDERIX_SERVER");

            if (string.IsNullOrWhiteSpace(server))
                return address;

            Uri uri = new Uri(address);

            return server.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery.TrimEnd('/');
        }
    }
}
