/*
 * Wire form of a pet: JsonProperty maps the service's keys, such as nombremasc and generomasc,
 * onto English property names, and the birth date stays unparsed text.
 */
using System;
using Newtonsoft.Json;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class PetData
    {
        [JsonProperty("idmascota")]
        public int Id { get; set; }

        [JsonProperty("nombremasc")]
        public string Name { get; set; }

        [JsonProperty("raza")]
        public string Breed { get; set; }

        [JsonProperty("fechanacmasc")]
        public string BirthDateString { get; set; }
        
        [JsonProperty("generomasc")]
        public short? Gender { get; set; }

        [JsonProperty("idtipomascota")]
        public int? Type { get; set; }
    }
}
