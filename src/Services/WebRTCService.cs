using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GaldeRix.Common.SharedTypes;

namespace GaldeRix.Services
{
    public class WebRTCService
    {
        /// <summary>
        /// Fetches the session id and token. Unlike VelService, a non-success status throws a plain
        /// Exception here, not ServiceProviderException.
        /// </summary>
        public static async Task<WebRTCSessionData> GetSessionData()
        {
            try
            {
                var httpClient = GetHttpClient();
                var url = Constants.WebRTCSessionUrl;

                //Create the request
                using var httpResponseMessage = await httpClient.GetAsync(url);
                //Check the response message
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult

                    // An empty body or a "null" body returns null instead of throwing.
                    return JsonConvert.DeserializeObject<WebRTCSessionData>(responseResultJson);
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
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
        /// This client is separate from VelService's, because each class holds its own static
        /// instance.
        /// </summary>
        private static HttpClient GetHttpClient()
        {
            return SharedHttpClient;
        }
    }
}
