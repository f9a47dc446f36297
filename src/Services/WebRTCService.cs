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
        public static async Task<WebRTCSessionData> GetSessionData()
        {
            try
            {
                var httpClient = GetHttpClient();
                var url = Constants.WebRTCSessionUrl;

                //Create the request
                var httpResponseMessage = await httpClient.GetAsync(url);
                //Check the response message
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseResultJson = await httpResponseMessage.Content.ReadAsStringAsync();//getresult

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
        
        private static HttpClient GetHttpClient()
        {
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }
    }
}
