/*
 * Wire form of a relative: JsonProperty maps the keys idcliente, nombrefam, apellidofam and
 * documentofam onto Id, FirstName, LastName and Identifier.
 */
using System;
using Newtonsoft.Json;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class RelativeData
    {
        [JsonProperty("idcliente")]
        public long Id { get; set; }

        [JsonProperty("nombrefam")]
        public string FirstName { get; set; }

        [JsonProperty("apellidofam")]
        public string LastName { get; set; }
        
        [JsonProperty("documentofam")]
        public string Identifier { get; set; }
    }
}
