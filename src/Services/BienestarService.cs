using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.SharedTypes;
using Newtonsoft.Json;

namespace GaldeRix.Services
{
    /// <summary>
    /// Static client for the online doctor endpoints under Constants.BienestarApiUrl. Every call
    /// shares one HttpClient and throws ServiceProviderException on a null or non-success
    /// response.
    /// </summary>
    public class BienestarService
    {
        #region Static Methods

        /// <summary>
        /// Get list of available specialties in MelHistorias service
        /// </summary>
        /// <returns></returns>
        public async static Task<List<SpecialtyData>> GetMedicoEnLineaAvailableSpecialties()
        {
            try
            {
                var httpClient = GetHttpClient();
                // The program id "9" is fixed here, so every caller gets the specialty list for
                // that program only.
                var url = String.Concat(Constants.BienestarApiUrl,
                    Constants.MelSpecialtyListServiceTemplate.Replace("{idprograma}", Uri.EscapeDataString("9")));

                using var response = await httpClient.GetAsync(url);
                if (response != null &&
                    response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // An empty JSON array gives an empty list, and a literal null body gives null,
                    // so callers should handle both.
                    List<SpecialtyData> result = JsonConvert.DeserializeObject<List<SpecialtyData>>(content);
                    return result;

                }
                else
                {
                    // Any non-2xx status is turned into ServiceProviderException, so the HTTP
                    // status code is not passed on.
                    throw new ServiceProviderException();
                }
            }
            catch(Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Gets the first available doctor for a specific specialty.
        /// </summary>
        /// <returns>The medico en linea available doctor.</returns>
        /// <param name="specialtyId">Specialty identifier, obtained from GetMelSpecialties().</param>
        /// <param name="userId">Current user identifier.</param>
        /// <param name="exludedDoctorIds">List of doctors to exlude. Null not accepted.</param>
        public async static Task<DoctorData> GetMedicoEnLineaAvailableDoctor(long specialtyId, long userId, List<long> exludedDoctorIds)
        {
            // Both ids must be positive. Zero or negative throws before any request is sent.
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
                var url = String.Concat(Constants.BienestarApiUrl,
                    Constants.MelSpecialtyAvailableDoctorServiceTemplate.Replace("{idespecialidad}",
                        specialtyId.ToString()));

                // Null or empty exclusions add no filter. For example, ids 12 and 40 append
                // "&NOidmedico=12,40", which assumes the template already holds a query string.
                if (exludedDoctorIds != null && exludedDoctorIds.Count > 0)
                {
                    var exludedDoctorIdsStr = String.Join(",", exludedDoctorIds.ToArray());
                    url = url + "&NOidmedico=" + exludedDoctorIdsStr;
                }

                // User id 1 is treated as a test account and is asked for a test doctor. The
                // exclusion filter, if any, comes before this parameter.
                if (userId == 1)
                {
                    url = url + Constants.MelSpecialtyAvailableTestDoctorServiceParameter;
                }

                using var response = await httpClient.GetAsync(url);
                if (response != null &&
                    response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<List<DoctorData>>(content);
                    // Only the first doctor returned is used. An empty list or an empty body yields
                    // null, which means no doctor is available rather than an error.
                    return result?.FirstOrDefault();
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
        /// Rates the medico en linea call.
        /// </summary>
        /// <returns>The medico en linea call.</returns>
        /// <param name="callId">Call identifier.</param>
        /// <param name="rating">Rating.</param>
        public async static Task RateMedicoEnLineaCall(long callId, short rating)
        {
            if (callId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // The rating must be 1 to 5 inclusive. For example, 0 or 6 throws
            // ArgumentOutOfRangeException.
            if (rating <= 0 || rating > 5)
            {
                throw new ArgumentOutOfRangeException();
            }
            try
            {
                var httpClient = GetHttpClient();
                var url = String.Concat(Constants.BienestarApiUrl,
                    Constants.MedicoEnLineaCallRateServiceTemplate
                    .Replace("{idllamada}", callId.ToString())
                    .Replace("{calificacion}", rating.ToString()));

                // All data travels in the URL, so the POST body is empty.
                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));
                if (response != null &&
                    response.IsSuccessStatusCode)
                {
                    // The body is read but not checked. Any success status counts as a recorded
                    // rating.
                    var content = await response.Content.ReadAsStringAsync();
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
        /// Saves the medico en linea log.
        /// </summary>
        /// <returns>The medico en linea log.</returns>
        /// <param name="userId">User identifier.</param>
        /// <param name="appId">Application identifier.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="identifier">Identifier.</param>
        /// <param name="reason">Reason.</param>
        /// <param name="specialtyId">Specialty identifier.</param>
        /// <param name="logType">Log type.</param>
        public async static Task SaveMedicoEnLineaLog(long userId,
            string appId,
            string firstName,
            string lastName,
            string identifier,
            string reason,
            long specialtyId,
            LogTypes logType)
        {
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (specialtyId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // The required text fields are rejected when null, empty or whitespace only. A null
            // reason is sent as an empty value instead.
            if (String.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentNullException();
            }

            if (String.IsNullOrWhiteSpace(firstName))
            {
                throw new ArgumentNullException();
            }

            if (String.IsNullOrWhiteSpace(lastName))
            {
                throw new ArgumentNullException();
            }

            if (String.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentNullException();
            }

            try
            {
                // The user-supplied text is URI-escaped so characters like spaces or '&' do not
                // break the query. The numeric ids need no escaping.
                var url = String.Concat(Constants.BienestarApiUrl,
                    Constants.MedicoEnLineaLogServiceTemplate
                    .Replace("{postkey}",
                        Constants.MedicoEnLineaLogServiceKey)
                    .Replace("{idclienteidprograma}",
                        userId.ToString())
                    .Replace("{idprograma}",
                        Uri.EscapeDataString(appId))
                    .Replace("{documento}",
                        Uri.EscapeDataString(identifier))
                    .Replace("{apellidocliente}",
                         Uri.EscapeDataString(lastName))
                    .Replace("{nombrecliente}",
                         Uri.EscapeDataString(firstName))
                    .Replace("{reason}",
                         Uri.EscapeDataString(reason ?? String.Empty))
                    .Replace("{idespecialidad}",
                         specialtyId.ToString())
                    .Replace("{idtipolog}",
                        ((int)logType).ToString()));

                var httpClient = GetHttpClient();
                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null &&
                    response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // The service reports success in its body, not just its status. The first
                    // entry must carry respuesta equal to 1, otherwise the log counts as not
                    // saved.
                    var obj = JsonConvert.DeserializeObject<List<ServiceResponseData>>(content)?.FirstOrDefault();

                    if (obj == null ||
                        !obj.respuesta.HasValue ||
                        obj.respuesta.Value != 1)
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

        #endregion

        #region Private Methods

        /// <summary>
        /// The one client, asking for JSON responses, that every call shares, so its connections
        /// are reused instead of left open by a client per call.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = new HttpClient
        {
            DefaultRequestHeaders = { Accept = { new MediaTypeWithQualityHeaderValue("application/json") } }
        };

        /// <summary>
        /// Returns the shared client that asks for JSON responses.
        /// </summary>
        private static HttpClient GetHttpClient()
        {
            return SharedHttpClient;
        }

        #endregion
    }
}
