/*
 * Maps the session_id and token fields of a JSON session reply onto SessionId and Token.
 */
using System;
using Newtonsoft.Json;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class WebRTCSessionData
    {
        [JsonProperty("session_id")]
        public string SessionId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
