/*
 * Wraps two remote HTTP services as static async methods: the vet call service at
 * Constants.VetCallsUrl and the pet data service at Constants.PetDataUrl. Methods that take
 * arguments reject bad ones before any request is made. Each method then builds the URL, filling
 * its {token} parts by string replacement, and sends a GET or a POST with an empty body, so all
 * data travels in the query string. A failing status becomes ServiceProviderException. Reads
 * return the parsed JSON, and writes other than rating also require the first reply entry to have
 * respuesta 1. The one shared state is a single HttpClient, and the calls need no particular
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

using GaldeRix.Common.Enums;
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;

namespace GaldeRix.Services
{
    /// <summary>
    /// All members are static, so callers use the class directly without creating an instance.
    /// </summary>
    public class VelService
    {
        /// <summary>
        /// Lists vet specialties with a GET that takes no parameters and returns the parsed list as
        /// it comes; a JSON null body gives null rather than an empty list.
        /// </summary>
        public static async Task<List<SpecialtyData>> GetVeterinarioEnLineaAvailableSpecialties()
        {
            try
            {
                // Every call gets the same static client, so all requests share its Accept header
                // and its connections.
                var httpClient = GetHttpClient();
                var url = Constants.VetCallsUrl + "/wsservicios.aspx?funcion=listadoespecialidades";

                //Create the request
                using var httpResponseMessage = await httpClient.GetAsync(url);
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    return JsonConvert.DeserializeObject<List<SpecialtyData>>(responseResultJson);
                }
                else
                {
                    // A failing status code becomes ServiceProviderException. Transport errors
                    // from GetAsync and JSON errors from parsing reach the caller unchanged
                    // through the rethrow below.
                    throw new ServiceProviderException();
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace, so this
                // catch does not change what callers see.
                throw;
            }
        }

        /// <summary>
        /// Asks for one doctor available in the given specialty, leaving out the ids in
        /// exludedDoctorIds. It returns the first entry of the reply list, or null when that list
        /// is empty or null.
        /// </summary>
        public static async Task<DoctorData> GetVeterinarioEnLineaAvailableVet(
              long specialtyId
            , long userId
            , List<long> exludedDoctorIds
        )
        {
            // Both ids must be positive; zero or a negative value throws before any URL is built.
            if (specialtyId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                var httpClient = GetHttpClient();
                // Example: specialtyId 3 gives ...funcion=medicodisponible&idespecialidad=3, and
                // with exludedDoctorIds [7, 12] the next step appends &NOidmedico=7,12.
                var url = (Constants.VetCallsUrl + "/wsservicios.aspx?funcion=medicodisponible&idespecialidad={idespecialidad}")
                    .Replace("{idespecialidad}", specialtyId.ToString());

                // A null or empty list adds no NOidmedico parameter at all, so the server gets no
                // exclusions.
                if (exludedDoctorIds != null && exludedDoctorIds.Count > 0)
                {
                    var excludedDoctorIdsList = string.Join(",", exludedDoctorIds.ToArray());
                    url += "&NOidmedico=" + excludedDoctorIdsList;
                }

                // A userId of exactly 1 appends test=1 to the query; no other id does.
                if (userId == 1)
                {
                    url += "&test=1";
                }

                //Create the request
                using var httpResponseMessage = await httpClient.GetAsync(url);
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    // Which doctor comes back depends on the order in which the server lists them;
                    // any further entries are ignored.
                    return JsonConvert.DeserializeObject<List<DoctorData>>(responseResultJson)?.FirstOrDefault();
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a rating from 1 to 5 for a call as a POST. The reply body is read but never
        /// parsed, so only the HTTP status decides success.
        /// </summary>
        public static async Task RateVeterinarioEnLineaCall(
              long callId
            , short rating
        )
        {
            if (callId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Accepts only 1 through 5, so both 0 and 6 throw ArgumentOutOfRangeException.
            if (rating <= 0 || rating > 5)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                var httpClient = GetHttpClient();
                // Example: callId 42 with rating 5 gives
                // ...funcion=calificarllamada&idllamada=42&calificacion=5; plain numbers need no
                // escaping.
                var url = (Constants.VetCallsUrl + "/wsservicios.aspx?funcion=calificarllamada&idllamada={idllamada}&calificacion={calificacion}")
                    .Replace("{idllamada}", callId.ToString())
                    .Replace("{calificacion}", rating.ToString());

                //Create the request
                using var httpResponseMessage = await httpClient.PostAsync(url, new StringContent(string.Empty));
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    return;
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the list of pet types from the pet data service under the /soswsdeploy path,
        /// with the postkey token filled by a fixed string.
        /// </summary>
        public static async Task<List<PetType>> GetAvailablePetTypes()
        {
            try
            {
                var httpClient = GetHttpClient();
                var url = (Constants.PetDataUrl + "/soswsdeploy/wsservicios.aspx?postkey={postkey}&funcion=consultatipomascota")
                    .Replace("{postkey}", "POSTKEY_PLACEHOLDER");

                //Create the request
                using var httpResponseMessage = await httpClient.GetAsync(url);
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    return JsonConvert.DeserializeObject<List<PetType>>(responseResultJson);
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the client's pets as the parsed reply list; a userId that is not positive throws
        /// before any request.
        /// </summary>
        public static async Task<List<PetData>> GetUserPets(long userId)
        {
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                var httpClient = GetHttpClient();
                // Example: userId 15 gives ...funcion=consultamascotas&idcliente=15 once the
                // postkey is filled.
                var url = (Constants.PetDataUrl + "/soswsdeploy/wsservicios.aspx?postkey={postkey}&funcion=consultamascotas&idcliente={idcliente}")
                    .Replace("{postkey}", "POSTKEY_PLACEHOLDER")
                    .Replace("{idcliente}", userId.ToString());

                //Create the request
                using var httpResponseMessage = await httpClient.GetAsync(url);
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    return JsonConvert.DeserializeObject<List<PetData>>(responseResultJson);
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Overwrites an existing pet's fields through actualizamascotas. It completes quietly only
        /// when the service confirms with respuesta 1; otherwise it throws
        /// ServiceProviderException.
        /// </summary>
        public static async Task UpdateUserPet(
              int petId
            , string name
            , string breed
            , int gender
            , DateTime birthDate
            , int type
        )
        {
            if (petId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // A null, empty or whitespace-only name or breed raises ArgumentNullException.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrWhiteSpace(breed))
            {
                throw new ArgumentNullException();
            }

            // Gender and type are only checked to be positive, not against any known set of
            // values.
            if (gender <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (type <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                var httpClient = GetHttpClient();
                // Name and breed pass through Uri.EscapeDataString, so spaces and & cannot break
                // the query. That escaping also encodes braces, so no substituted value can
                // contain a later {token}. The date uses MM/dd/yyyy in the invariant culture so
                // the separator stays "/": 5 March 2020 becomes 03/05/2020, and the time part is
                // dropped.
                var url = (
                          Constants.PetDataUrl + "/soswsdeploy/wsservicios.aspx?postkey={postkey}" +
                          "&funcion=actualizamascotas&idmascota={idmascota}&nombremasc={nombremasc}&raza={raza}&fechanacmasc={fechanacmasc}&generomasc={generomasc}&idtipomascota={idtipomascota}"
                    )
                    .Replace("{postkey}", "POSTKEY_PLACEHOLDER")
                    .Replace("{idmascota}", petId.ToString())
                    .Replace("{nombremasc}", Uri.EscapeDataString(name))
                    .Replace("{raza}", Uri.EscapeDataString(breed))
                    .Replace("{generomasc}", gender.ToString())
                    .Replace("{idtipomascota}", type.ToString())
                    .Replace("{fechanacmasc}", birthDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));

                //Create the request
                using var httpResponseMessage = await httpClient.PostAsync(url, new StringContent(string.Empty));
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    // The service answers with a list of status entries; only the first one is
                    // examined, and its descripcion is not read.
                    ServiceResponseData serviceControlResponse = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseResultJson)?.FirstOrDefault();

                    // Fails on a null or empty list, a missing respuesta, or any value other than
                    // 1; for example, a reply of [{"respuesta":0}] throws
                    // ServiceProviderException.
                    if (serviceControlResponse == null || serviceControlResponse.respuesta == null || serviceControlResponse.respuesta.Value != 1)
                    {
                        throw new ServiceProviderException();
                    }
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds a pet for a client through insertamascotas. It uses the same checks, escaping and
        /// status rule as UpdateUserPet but is keyed by idcliente instead of a pet id, and it
        /// returns no new pet id.
        /// </summary>
        public static async Task CreateUserPet(
              long userId
            , string name
            , string breed
            , int gender
            , DateTime birthDate
            , int type
        )
        {
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrWhiteSpace(breed))
            {
                throw new ArgumentNullException();
            }

            if (gender <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (type <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                var httpClient = GetHttpClient();
                // Example: userId 15, name "Max Jr" and type 1 put nombremasc=Max%20Jr,
                // idcliente=15 and idtipomascota=1 into the query.
                var url = (
                          Constants.PetDataUrl + "/soswsdeploy/wsservicios.aspx?postkey={postkey}" +
                          "&funcion=insertamascotas&nombremasc={nombremasc}&raza={raza}&fechanacmasc={fechanacmasc}&generomasc={generomasc}&idcliente={idcliente}&idtipomascota={idtipomascota}"
                    )
                    .Replace("{postkey}", "POSTKEY_PLACEHOLDER")
                    .Replace("{idcliente}", userId.ToString())
                    .Replace("{nombremasc}", Uri.EscapeDataString(name))
                    .Replace("{raza}", Uri.EscapeDataString(breed))
                    .Replace("{generomasc}", gender.ToString())
                    .Replace("{idtipomascota}", type.ToString())
                    .Replace("{fechanacmasc}", birthDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));

                //Create the request
                using var httpResponseMessage = await httpClient.PostAsync(url, new StringContent(string.Empty));
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    ServiceResponseData serviceControlResponse = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseResultJson)?.FirstOrDefault();

                    if (serviceControlResponse == null || serviceControlResponse.respuesta == null || serviceControlResponse.respuesta.Value != 1)
                    {
                        throw new ServiceProviderException();
                    }
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes a pet by id through eliminamascotas; like the other writes, it succeeds only
        /// when the first reply entry has respuesta 1.
        /// </summary>
        public static async Task DeleteUserPet(
              int petId
        )
        {
            if (petId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                var httpClient = GetHttpClient();
                var url = (
                          Constants.PetDataUrl + "/soswsdeploy/wsservicios.aspx?postkey={postkey}" +
                          "&funcion=eliminamascotas&idmascota={idmascota}"
                    )
                    .Replace("{postkey}", "POSTKEY_PLACEHOLDER")
                    .Replace("{idmascota}", petId.ToString());

                //Create the request
                using var httpResponseMessage = await httpClient.PostAsync(url, new StringContent(string.Empty));
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    ServiceResponseData serviceControlResponse = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseResultJson)?.FirstOrDefault();

                    if (serviceControlResponse == null || serviceControlResponse.respuesta == null || serviceControlResponse.respuesta.Value != 1)
                    {
                        throw new ServiceProviderException();
                    }
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a log entry through altalog with the client's id, names and document, the app id,
        /// the specialty and the log type. It succeeds only when the first reply entry has
        /// respuesta 1.
        /// </summary>
        public static async Task SaveVeterinarioEnLineaLog(
              long userId
            , string appId
            , string firstName
            , string lastName
            , string identifier
            , string reason
            , long specialtyId
            , LogTypes logType
        )
        {
            // Ids must be positive, and appId, firstName, lastName and identifier must not be
            // blank; reason is not checked.
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (specialtyId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrWhiteSpace(firstName))
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrWhiteSpace(lastName))
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentNullException();
            }

            try
            {
                var httpClient = GetHttpClient();
                // A null reason is sent as an empty value, and logType is sent as its integer
                // value. {idprograma} cannot match inside {idclienteidprograma} because of the
                // braces, so the order of replacement does not matter. Example: userId 15 gives
                // idclienteidprograma=15.
                var url = (
                        Constants.VetCallsUrl + "/wsservicios.aspx?postkey={postkey}" +
                        "&funcion=altalog&idclienteidprograma={idclienteidprograma}&idprograma={idprograma}&documento={documento}&apellidocliente={apellidocliente}&nombrecliente={nombrecliente}&reason={reason}&idespecialidad={idespecialidad}&idtipolog={idtipolog}"
                    )
                    .Replace("{postkey}", "POSTKEY_PLACEHOLDER")
                    .Replace("{idclienteidprograma}", userId.ToString())
                    .Replace("{idprograma}", Uri.EscapeDataString(appId))
                    .Replace("{documento}", Uri.EscapeDataString(identifier))
                    .Replace("{apellidocliente}", Uri.EscapeDataString(lastName))
                    .Replace("{nombrecliente}", Uri.EscapeDataString(firstName))
                    .Replace("{reason}", Uri.EscapeDataString(reason ?? string.Empty))
                    .Replace("{idespecialidad}", specialtyId.ToString())
                    .Replace("{idtipolog}", ((int)logType).ToString());

                //Create the request
                using var httpResponseMessage = await httpClient.PostAsync(url, new StringContent(string.Empty));
                //Check the response message
                if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult
                    ServiceResponseData serviceControlResponse = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseResultJson)?.FirstOrDefault();

                    if (serviceControlResponse == null || serviceControlResponse.respuesta == null || serviceControlResponse.respuesta.Value != 1)
                    {
                        throw new ServiceProviderException();
                    }
                }
                else
                {
                    throw new ServiceProviderException();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The one client that every call shares, so its connections are reused instead of left
        /// open by a client per call.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = new HttpClient
        {
            DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
        };

        /// <summary>
        /// Returns the single static client, so any change to its DefaultRequestHeaders would
        /// affect every request, including those already running at the same time.
        /// </summary>
        private static HttpClient GetHttpClient()
        {
            return SharedHttpClient;
        }
    }
}
