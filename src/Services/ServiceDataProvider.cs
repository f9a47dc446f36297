using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GaldeRix.Common.DependencyServices;
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.SharedTypes;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GaldeRix.Services
{
    /// <summary>
    /// Central Data provider class. Calls appropriate methods to retreive model objects from a particular data source.
    /// </summary>
    public class ServiceDataProvider
    {
        #region Login
        /// <summary>
        /// Processes the login (user verification). If login is successful, it returns the user's login data. Otherwise, it throws an exception.
        /// </summary>
        /// <returns>The login.</returns>
        /// <param name="lastName">Last name.</param>
        /// <param name="identifier">Identifier.</param>
        public static async Task<LoginData> ProcessLogin(string lastName, string identifier)
        {
            if (String.IsNullOrWhiteSpace(lastName) || String.IsNullOrWhiteSpace(identifier))
            {
                // Whitespace-only values are rejected here too, before any request is made. No
                // parameter name is given.
                throw new ArgumentNullException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/login.aspx?apellido={apellido}&documento={documento}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{apellido}", Uri.EscapeDataString(lastName)).Replace("{documento}", Uri.EscapeDataString(identifier));


                // lastName and identifier were escaped above, so characters such as '&', '=' or
                // spaces in user input cannot add or split query parameters. The using declaration
                // disposes the response at the end of the try block, after its content has been
                // read.
                using var response = await httpClient.GetAsync(url);

                // A non-success status becomes ServiceProviderException. Transport failures such
                // as DNS errors or timeouts are thrown by GetAsync itself and never reach this
                // check.
                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var loginData = JsonConvert.DeserializeObject<List<LoginData>>(responseStream)?.FirstOrDefault();

                    if (loginData == null)
                    {
                        // An empty JSON array or a literal null body both leave loginData null, so
                        // a successful HTTP status with no user record still fails. It fails with
                        // NullReferenceException, not ServiceProviderException, and callers can
                        // tell the two cases apart by type.
                        throw new NullReferenceException();
                    }

                    // Save timestamp of login to control expiration
                    loginData.timestamp = DateTime.UtcNow;

                    // Get an array of available SOS modules
                    if (!string.IsNullOrWhiteSpace(loginData.idmodulos))
                    {
                        // The list is created only when deserialization did not already fill it.
                        // Any ids already present are kept, and the parsed ids are appended after
                        // them.
                        if (loginData.AvailableServices == null)
                        {
                            loginData.AvailableServices = new List<int>();
                        }
                        // The module ids arrive as one dash-separated string. Because '-' is the
                        // separator, a negative id cannot be expressed. For example, "3-x-0-12"
                        // yields 3 and 12.
                        var serviceIds = loginData.idmodulos.Split('-');
                        foreach (var serviceId in serviceIds)
                        {
                            var serviceIdInt = 0;
                            // TryParse leaves serviceIdInt at 0 when a piece is empty or
                            // non-numeric, so the check below drops it along with any explicit
                            // zero.
                            int.TryParse(serviceId, out serviceIdInt);
                            if (serviceIdInt > 0)
                            {
                                // Duplicates are not filtered, so "3-3" adds 3 twice.
                                loginData.AvailableServices.Add(serviceIdInt);
                            }
                        }
                    }

                    // Save current version of the app that is logging in
                    var appVersionService = DependencyService.Get<IAppVersionProvider>();
                    // DependencyService.Get returns null when no IAppVersionProvider is registered
                    // on the platform, and this line would then throw. That exception reaches the
                    // caller through the rethrow below.
                    loginData.LoginAppVersion = appVersionService.GetAppVersion();

                    // The returned data carries a UTC login timestamp and the app version at the
                    // time of login, both set after deserialization, so server values for them are
                    // overwritten.
                    return loginData;
                }
                else
                {
                    throw new ServiceProviderException();
                }

            }
            catch (Exception)
            {
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see exactly what was raised inside the try.
                throw;
            }

        }
        #endregion

        #region Catalog items
        /// <summary>
        /// Gets the catalog types.
        /// </summary>
        /// <returns>The catalog types.</returns>
        public static async Task<List<CatalogData>> GetCatalogTypes()
        {
            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url (base address) for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/menu.aspx";

                using var response = await httpClient.GetAsync(url);

                // The same status rule applies as in ProcessLogin, and the result may be null or
                // empty as returned.
                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var catalogData = JsonConvert.DeserializeObject<List<CatalogData>>(responseStream);

                    // An empty array yields an empty list. A null body yields null, so callers
                    // must handle both.
                    return catalogData;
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
        /// Gets the catalog items.
        /// </summary>
        /// <returns>The catalog items.</returns>
        /// <param name="catalogTypeId">Catalog type identifier.</param>
        public static async Task<List<CatalogItemData>> GetCatalogItems(int catalogTypeId)
        {
            // Ids of zero or less are rejected before any network call.
            if (catalogTypeId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/submenu.aspx?idmenu={idmenu}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{idmenu}", catalogTypeId.ToString());


                using var response = await httpClient.GetAsync(url);

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var catalogItemsData = JsonConvert.DeserializeObject<List<CatalogItemData>>(responseStream);

                    return catalogItemsData;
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
        #endregion

        #region Service items
        /// <summary>
        /// Gets the service items.
        /// </summary>
        /// <returns>The service items.</returns>
        /// <param name="serviceTypeId">Service type identifier.</param>
        public static async Task<List<ServiceItemData>> GetServiceItems(int serviceTypeId)
        {
            // Ids of zero or less are rejected before any network call.
            if (serviceTypeId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/submenutexto.aspx?idsecciontexto={idsecciontexto}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{idsecciontexto}", serviceTypeId.ToString());


                using var response = await httpClient.GetAsync(url);

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var catalogItemsData = JsonConvert.DeserializeObject<List<ServiceItemData>>(responseStream);

                    return catalogItemsData;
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
        #endregion

        #region Catalog details
        /// <summary>
        /// Gets the catalog details by CatalogItemId (or CatalogTypeId) and FilterId.
        /// FilterId is optional. If FilterId == null, then returns all items for that particular CatalogItemId.
        /// If FilterId == valid id, then return the items in the catalog specified by that id.
        /// </summary>
        /// <returns>The catalog details.</returns>
        /// <param name="catalogTypeId">Catalog type identifier.</param>
        /// <param name="catalogItemId">Catalog item identifier.</param>
        /// <param name="filterId">Filter identifier.</param>
        public static async Task<List<CatalogDetailData>> GetCatalogDetails(int? catalogTypeId, int? catalogItemId, int? filterId = null)
        {
            // && binds tighter than ||, so each id is checked on its own. Null ids pass, and only
            // a supplied value of zero or less is rejected.
            if (catalogTypeId.HasValue && catalogTypeId.Value <= 0 || catalogItemId.HasValue && catalogItemId.Value <= 0 ||
                filterId.HasValue && filterId.Value <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/detallemenu.aspx";

                // Assign 'url' params with the apropriate values
                if (catalogTypeId.HasValue)
                {
                    // When both ids are supplied, catalogTypeId wins and catalogItemId is not
                    // sent.
                    url += "?idmenu=" + catalogTypeId.Value.ToString();
                }
                else if (catalogItemId.HasValue)
                {
                    url += "?idsubmenu=" + catalogItemId.Value.ToString();
                }
                // The filter is appended with '&', so it joins the query string opened by one of
                // the ids above.
                if (filterId.HasValue)
                {
                    url += "&idfiltro=" + filterId.Value.ToString();
                }


                using var response = await httpClient.GetAsync(url);

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var catalogDetailsData = JsonConvert.DeserializeObject<List<CatalogDetailData>>(responseStream);

                    return catalogDetailsData;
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
        /// Gets the service detail.
        /// </summary>
        /// <returns>The service detail.</returns>
        /// <param name="serviceId">Service identifier.</param>
        public static async Task<ServiceDetailData> GetServiceDetail(int serviceId)
        {
            // Ids of zero or less are rejected before any network call.
            if (serviceId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/detalletexto.aspx?idsubmenutexto={idsubmenutexto}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{idsubmenutexto}", serviceId.ToString());

                using var response = await httpClient.GetAsync(url);

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var serviceDetailData = JsonConvert.DeserializeObject<List<ServiceDetailData>>(responseStream)?.FirstOrDefault();

                    // Unlike ProcessLogin, an empty result returns null here instead of throwing.
                    return serviceDetailData;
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
        #endregion

        #region Filters
        /// <summary>
        /// Gets the filters.
        /// </summary>
        /// <returns>The filters.</returns>
        /// <param name="catalogTypeId">Catalog type identifier.</param>
        /// <param name="catalogItemId">Catalog item identifier.</param>
        public static async Task<List<FilterData>> GetFilters(int? catalogTypeId, int? catalogItemId)
        {
            if (catalogTypeId.HasValue && catalogTypeId.Value <= 0 || catalogItemId.HasValue && catalogItemId.Value <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Create http client instance
            var httpClient = GetHttpClient();

            // Create url for our service call
            var url = Constants.EmergencyAppUrl + "/soswsdeploy/filtros.aspx";

            // Assign 'url' params with the apropriate values
            if (catalogTypeId.HasValue)
            {
                // As in GetCatalogDetails, catalogTypeId takes precedence, and catalogItemId is
                // used only when no type id is given.
                url += "?idmenu=" + catalogTypeId.Value.ToString();
            }
            else if (catalogItemId.HasValue)
            {
                url += "?idsubmenu=" + catalogItemId.Value.ToString();
            }

            // This method has no try block. Network and deserialization exceptions propagate
            // exactly as they do from the wrapped methods.
            using var response = await httpClient.GetAsync(url);

            if (response != null && response.IsSuccessStatusCode)
            {
                // Read response stream
                var responseStream = await response.Content.ReadAsStringAsync();

                // Deserialize response stream
                var filterData = JsonConvert.DeserializeObject<List<FilterData>>(responseStream);

                return filterData;
            }
            else
            {
                throw new ServiceProviderException();
            }
        }
        #endregion

        #region Member data and status methods
        /// <summary>
        /// Activates the service.
        /// </summary>
        /// <returns>The service.</returns>
        /// <param name="userId">User identifier.</param>
        /// <param name="serviceId">Service identifier.</param>
        public static async Task ActivateService(long userId, int serviceId)
        {
            // Both ids must be positive. Either one at zero or below stops the call before the
            // request.
            if (userId <= 0 || serviceId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?funcion=activarservicio&postkey={postkey}&idcliente={idcliente}&idmoduloactivar={idmoduloactivar}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idcliente}", userId.ToString()).Replace("{idmoduloactivar}", serviceId.ToString());

                // All data travels in the query string. The empty StringContent only satisfies
                // PostAsync, which needs a content object.
                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var responseData = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseStream)?.FirstOrDefault();
                    // The call counts as done only when the first element's respuesta is exactly
                    // 1. An empty array, a missing respuesta or any other value is reported as
                    // ServiceProviderException, the same as an HTTP error status.
                    if (responseData == null || (!responseData.respuesta.HasValue || responseData.respuesta.Value != 1))
                    {
                        throw new ServiceProviderException();
                    }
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
        /// Gets the relatives.
        /// </summary>
        /// <returns>The relatives.</returns>
        /// <param name="userId">User identifier.</param>
        public static async Task<List<RelativeData>> GetRelatives(long userId)
        {
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Create http client instance
            var httpClient = GetHttpClient();

            // Create url for our service call
            var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?funcion=consultafamiliares&postkey={postkey}&idcliente={idcliente}";

            // Assign 'url' params with the apropriate values
            url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idcliente}", userId.ToString());

            // The response is disposed when the method returns, after its content has been read.
            using var response = await httpClient.GetAsync(url);

            if (response != null && response.IsSuccessStatusCode)
            {
                // Read response stream
                var responseStream = await response.Content.ReadAsStringAsync();

                // Deserialize response stream
                var relativesData = JsonConvert.DeserializeObject<List<RelativeData>>(responseStream);

                return relativesData;
            }
            else
            {
                throw new ServiceProviderException();
            }   
        }

        /// <summary>
        /// Creates a relative.
        /// </summary>
        /// <returns>The relative.</returns>
        /// <param name="parentUserId">Parent user identifier.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="identifier">Identifier.</param>
        public static async Task CreateRelative(long parentUserId, string lastName, string firstName, string identifier)
        {
            // The checks run in order and only the first failing one is reported. For example, a
            // bad id with an empty name reports only the id.
            if (parentUserId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            else if (String.IsNullOrWhiteSpace(lastName))
            {
                // ArgumentNullException's single string argument is its parameter name, so this
                // text appears as ParamName. The same holds for the similar throws below.
                throw new ArgumentNullException("LastName cannot be null or empty.");
            }
            else if (String.IsNullOrWhiteSpace(firstName))
            {
                throw new ArgumentNullException("FirstName cannot be null or empty.");
            }
            else if (String.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentNullException("Identifier cannot be null or empty.");
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?funcion=insertafamiliares&postkey={postkey}&idclientepadre={idclientepadre}&apellidofam={apellidofam}&nombrefam={nombrefam}&documentofam={documentofam}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idclientepadre}", parentUserId.ToString())
                         .Replace("{apellidofam}", Uri.EscapeDataString(lastName)).Replace("{nombrefam}", Uri.EscapeDataString(firstName)).Replace("{documentofam}", Uri.EscapeDataString(identifier));

                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var responseData = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseStream)?.FirstOrDefault();
                    // Success requires respuesta to be exactly 1, as in the other update calls.
                    if (responseData == null || (!responseData.respuesta.HasValue || responseData.respuesta.Value != 1))
                    {
                        throw new ServiceProviderException();
                    }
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
        /// Updates the relative.
        /// </summary>
        /// <returns>The relative.</returns>
        /// <param name="relativeUserId">Relative user identifier.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="identifier">Identifier.</param>
        public static async Task UpdateRelative(long relativeUserId, string lastName, string firstName, string identifier)
        {
            // The relative's own id is sent as idcliente here. CreateRelative instead sends the
            // parent's id as idclientepadre.
            if (relativeUserId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            else if (String.IsNullOrWhiteSpace(lastName))
            {
                throw new ArgumentNullException("LastName cannot be null or empty.");
            }
            else if (String.IsNullOrWhiteSpace(firstName))
            {
                throw new ArgumentNullException("FirstName cannot be null or empty.");
            }
            else if (String.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentNullException("Identifier cannot be null or empty.");
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?funcion=actualizafamiliares&postkey={postkey}&idcliente={idcliente}&apellidofam={apellidofam}&nombrefam={nombrefam}&documentofam={documentofam}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idcliente}", relativeUserId.ToString())
                         .Replace("{apellidofam}", Uri.EscapeDataString(lastName)).Replace("{nombrefam}", Uri.EscapeDataString(firstName)).Replace("{documentofam}", Uri.EscapeDataString(identifier));

                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var responseData = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseStream)?.FirstOrDefault();
                    // Success requires respuesta to be exactly 1, as in the other update calls.
                    if (responseData == null || (!responseData.respuesta.HasValue || responseData.respuesta.Value != 1))
                    {
                        throw new ServiceProviderException();
                    }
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
        /// Deletes the relative.
        /// </summary>
        /// <returns>The relative.</returns>
        /// <param name="relativeUserId">Relative user identifier.</param>
        public static async Task DeleteRelative(long relativeUserId)
        {
            // The relative's own id is sent as idcliente.
            if (relativeUserId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?funcion=eliminafamiliares&postkey={postkey}&idcliente={idcliente}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idcliente}", relativeUserId.ToString());

                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var responseData = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseStream)?.FirstOrDefault();
                    // Success requires respuesta to be exactly 1, as in the other update calls.
                    if (responseData == null || (!responseData.respuesta.HasValue || responseData.respuesta.Value != 1))
                    {
                        throw new ServiceProviderException();
                    }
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
        /// Saves the terms and conditions reading.
        /// </summary>
        /// <returns>The terms and conditions reading.</returns>
        /// <param name="userId">User identifier.</param>
        public static async Task SaveTermsAndConditionsReading(long userId)
        {
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?postkey={postkey}&funcion=aceptoterminos&idcliente={idcliente}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idcliente}", userId.ToString());

                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var responseData = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseStream)?.FirstOrDefault();
                    // Success requires respuesta to be exactly 1, as in the other update calls.
                    if (responseData == null || (!responseData.respuesta.HasValue || responseData.respuesta.Value != 1))
                    {
                        throw new ServiceProviderException();
                    }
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
        /// Updates the user info.
        /// </summary>
        /// <returns>The user info.</returns>
        /// <param name="userId">User identifier.</param>
        /// <param name="email">Email.</param>
        /// <param name="phoneNumber">Phone number.</param>
        /// <param name="gender">Gender.</param>
        /// <param name="birthDate">Birth date.</param>
        public static async Task UpdateUserInfo(long userId, string email, string phoneNumber, int? gender, DateTime? birthDate)
        {
            // Only the user id is required. Every other field may be null and is then sent as an
            // empty parameter value.
            if (userId <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            try
            {
                // Create http client instance
                var httpClient = GetHttpClient();

                // Create url for our service call
                var url = Constants.EmergencyAppUrl + "/soswsdeploy/wsservicios.aspx?funcion=actualizadatos&postkey={postkey}&idcliente={idcliente}&email={email}&telefono={telefono}&genero={genero}&fechanac={fechanac}";

                // Assign 'url' params with the apropriate values
                url = url.Replace("{postkey}", "YOUR_POST_KEY").Replace("{idcliente}", userId.ToString())
                         .Replace("{email}", Uri.EscapeDataString(email ?? String.Empty)).Replace("{telefono}", Uri.EscapeDataString(phoneNumber ?? String.Empty))
                         .Replace("{genero}", gender.HasValue ? gender.Value.ToString() : "")
                         .Replace("{fechanac}", birthDate.HasValue ? Uri.EscapeDataString(birthDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)) : "");

                // The date is formatted month first with the invariant culture, so device locale
                // does not change it. It is then escaped. For example, 5 March 1990 becomes
                // 03/05/1990 and is sent as 03%2F05%2F1990.
                using var response = await httpClient.PostAsync(url, new StringContent(String.Empty));

                if (response != null && response.IsSuccessStatusCode)
                {
                    // Read response stream
                    var responseStream = await response.Content.ReadAsStringAsync();

                    // Deserialize response stream
                    var responseData = JsonConvert.DeserializeObject<List<ServiceResponseData>>(responseStream)?.FirstOrDefault();
                    // Success requires respuesta to be exactly 1, as in the other update calls.
                    if (responseData == null || (!responseData.respuesta.HasValue || responseData.respuesta.Value != 1))
                    {
                        throw new ServiceProviderException();
                    }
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
        #endregion

        #region Private methods
        /// <summary>
        /// Gets the http client.
        /// </summary>
        /// <returns>The http client.</returns>
        private static HttpClient GetHttpClient()
        {
            // Every call gets the same instance. Changing DefaultRequestHeaders or BaseAddress
            // here would affect all requests, including ones already in flight.
            return SharedHttpClient;
        }

        /// <summary>
        /// The one client that every call shares, so its connections are reused instead of left
        /// open by a client per call.
        /// </summary>
        private static readonly HttpClient SharedHttpClient = new HttpClient
        {
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
            }
        };
        #endregion
    }
}
