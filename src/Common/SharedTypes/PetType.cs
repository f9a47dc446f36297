/*
 * One pet type as listed by the service, mapping idtipomascota and tipomascota onto Id and Name.
 */
using System;
using Newtonsoft.Json;

namespace GaldeRix.Common.SharedTypes
{
    [Serializable]
    public class PetType
    {
        [JsonProperty("idtipomascota")]
        public int Id { get; set; }

        [JsonProperty("tipomascota")]
        public string Name { get; set; }
    }
}
