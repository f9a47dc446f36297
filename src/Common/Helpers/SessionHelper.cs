/*
 * Keeps the signed-in user's session. Login data is stored as JSON in Settings and cached in a
 * static field, which is filled on the first read of LoginData and emptied whenever the stored
 * data changes. The permission, terms and relative checks all read that cached object, so most
 * members expect a stored login to exist. RefreshLoginData runs the login again with the stored
 * apellido and documento when the data is stale, comes from another app version, or a refresh is
 * forced, and saves the result through SaveLoginData.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;
using GaldeRix.Models;
using GaldeRix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GaldeRix.Common.DependencyServices;
using GaldeRix.Common.Settings;
using Xamarin.Forms;

namespace GaldeRix.Common.Helpers
{
    public class SessionHelper
    {
        /// <summary>
        /// Cache behind LoginData; null means it has not been read yet or was invalidated.
        /// </summary>
        private static LoginData _LoginData;
        public static LoginData LoginData
        {
            get
            {
                // When nothing is stored this stays null, so every access re-reads Settings until
                // a login is saved.
                if (_LoginData == null)
                {
                    _LoginData = GetLoginData();
                }

                return _LoginData;
            }
        }

        /// <summary>
        /// Returns null for a blank stored string; malformed JSON lets the deserializer's exception
        /// reach the caller.
        /// </summary>
        private static LoginData GetLoginData()
        {
            try
            {
                string jsonString = Settings.Settings.LoginData;

                if (string.IsNullOrWhiteSpace(jsonString))
                    return null;

                return JsonConvert.DeserializeObject<LoginData>(jsonString);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the new data and drops the cache rather than keeping the passed object, so the
        /// next LoginData read deserializes what was stored.
        /// </summary>
        public static void SaveLoginData(LoginData loginData)
        {
            if (loginData == null)
                throw new ArgumentNullException("Login data cannot be null.");

            try
            {
                Settings.Settings.LoginData = JsonConvert.SerializeObject(loginData);

                _LoginData = null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Clearing both the stored string and the cache is what makes IsUserAuthenticated false
        /// and LoginData null afterwards.
        /// </summary>
        public static void DoLogout()
        {
            try
            {
                Settings.Settings.LoginData = string.Empty;

                _LoginData = null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads Settings directly instead of the cache and never throws. Blank data, data that
        /// deserializes to null, and data that cannot be parsed all count as signed out.
        /// </summary>
        public static bool IsUserAuthenticated()
        {
            try
            {
                string jsonString = Settings.Settings.LoginData;

                if (string.IsNullOrWhiteSpace(jsonString))
                    return false;

                LoginData loginData = JsonConvert.DeserializeObject<LoginData>(jsonString);

                if (loginData == null)
                    return false;

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Only the six service action types are gated. Each is allowed when
        /// LoginData.AvailableServices contains the enum's integer value, which needs a loaded
        /// login. Every other action type is allowed.
        /// </summary>
        public static bool CanTakeAction(ActionTypes actionType)
        {
            switch (actionType)
            {
                case ActionTypes.Services_LlamandoAlDoctor:
                case ActionTypes.Services_SoporteTecnologico:
                case ActionTypes.Services_Emergencias:
                case ActionTypes.Services_Odontologia:
                case ActionTypes.Services_VeterinarioEnLinea:
                case ActionTypes.Services_Bienestar:

                    return LoginData.AvailableServices.Any(x => x == (int)actionType);

                default:

                    return true;
            }
        }

        /// <summary>
        /// Refreshes when the cached timestamp is more than 120 whole minutes old, when the stored
        /// app version is blank or differs from the current one, or when force is set. For example,
        /// data stamped 150 minutes ago triggers a refresh, while 120.5 minutes does not. Any
        /// exception, including one from a missing login, is swallowed, so callers cannot tell
        /// whether a refresh happened.
        /// </summary>
        public static async Task RefreshLoginData(bool force = false)
        {
            try
            {
                string currentAppVersion = DependencyService.Get<IAppVersionProvider>().GetAppVersion();
                if (((int)(DateTime.UtcNow - LoginData.timestamp).TotalMinutes > 120 || 
                    string.IsNullOrWhiteSpace(LoginData.LoginAppVersion) || !LoginData.LoginAppVersion.Equals(currentAppVersion)) || force)
                {
                    // Logs in again with the cached apellido and documento; a null result leaves
                    // the existing data untouched.
                    LoginData loginData = await ServiceDataProvider.ProcessLogin(LoginData.apellido, LoginData.documento);

                    if (loginData == null)
                    {
                        return;
                    }

                    SaveLoginData(loginData);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers. The forced refresh runs only after
        /// the server call completes, and it reloads the login data whatever its age.
        /// </summary>
        public static async void SaveTermsAndConditionsReading()
        {
            try
            {
                await ServiceDataProvider.SaveTermsAndConditionsReading(LoginData.idcliente);

                // Actualiza los datos de login.

                await RefreshLoginData(true);
            }
            catch
            {
                throw;
            }
        }

        public static bool UserHasReadTermsAndConditions()
        {
            try
            {
                // Counts as read only when aceptoterminos has a value equal to 1; null login data
                // or any other value means not read.
                bool termsRead = (LoginData != null && LoginData.aceptoterminos.HasValue && LoginData.aceptoterminos.Value == 1);

                return termsRead;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Requires aceptafamiliares to equal 1 and the user not to be a relative, so a relative
        /// account never gets this right even when the flag is set.
        /// </summary>
        public static bool UserCanAssignRelatives()
        {
            if (LoginData != null && LoginData.aceptafamiliares.HasValue && LoginData.aceptafamiliares == 1)
            {
                return !UserIsRelative();
            }

            return false;
        }

        /// <summary>
        /// A relative is an account whose idclientepadre is set and non-zero; null and 0 both mean
        /// not a relative.
        /// </summary>
        public static bool UserIsRelative()
        {
            if (LoginData != null && LoginData.idclientepadre.HasValue)
            {
                return LoginData.idclientepadre.Value != 0;
            }

            return false;
        }

        /// <summary>
        /// Device-wide list of the idcliente values that accepted these terms; returns null when
        /// nothing is stored, and malformed JSON throws.
        /// </summary>
        public static List<long> GetLlamandoAlDoctorTermsReadings()
        {
            try
            {
                string jsonString = Settings.Settings.LlamandoAlDoctorTermsReadings;

                if (string.IsNullOrWhiteSpace(jsonString))
                    return null;

                return JsonConvert.DeserializeObject<List<long>>(jsonString);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds the current idcliente only if it is absent, so the list never holds duplicates,
        /// then rewrites the whole list. For example, [5, 9] with client 9 is saved unchanged.
        /// </summary>
        public static void SaveLlamandoAlDoctorTermsReading()
        {
            try
            {
                List<long> readings = GetLlamandoAlDoctorTermsReadings();

                if (readings == null)
                    readings = new List<long>();

                if (!readings.Any(x => x == LoginData.idcliente))
                {
                    readings.Add(LoginData.idcliente);
                }

                Settings.Settings.LlamandoAlDoctorTermsReadings = JsonConvert.SerializeObject(readings);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True only when a stored list contains the current idcliente, so different clients on one
        /// device are tracked separately.
        /// </summary>
        public static bool UserHasReadLlamandoAlDoctorTerms()
        {
            try
            {
                List<long> readings = GetLlamandoAlDoctorTermsReadings();

                if (readings != null)
                {
                    bool termsRead = readings.Any(x => x == LoginData.idcliente);

                    return termsRead;
                }

                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same storage scheme as the LlamandoAlDoctor readings, kept under its own
        /// Settings key.
        /// </summary>
        public static List<long> GetVeterinarioEnLineaTermsReadings()
        {
            try
            {
                string jsonString = Settings.Settings.VeterinarioEnLineaTermsReadings;

                if (string.IsNullOrWhiteSpace(jsonString))
                    return null;

                return JsonConvert.DeserializeObject<List<long>>(jsonString);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Performs the same add-if-absent and rewrite as SaveLlamandoAlDoctorTermsReading, against
        /// the VeterinarioEnLinea list.
        /// </summary>
        public static void SaveVeterinarioEnLineaTermsReading()
        {
            try
            {
                List<long> readings = GetVeterinarioEnLineaTermsReadings();

                if (readings == null)
                    readings = new List<long>();

                if (!readings.Any(x => x == LoginData.idcliente))
                {
                    readings.Add(LoginData.idcliente);
                }

                Settings.Settings.VeterinarioEnLineaTermsReadings = JsonConvert.SerializeObject(readings);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks the current idcliente against the VeterinarioEnLinea list; a missing list gives
        /// false.
        /// </summary>
        public static bool UserHasReadVeterinarioEnLineaTerms()
        {
            try
            {
                List<long> readings = GetVeterinarioEnLineaTermsReadings();

                if (readings != null)
                {
                    bool termsRead = readings.Any(x => x == LoginData.idcliente);

                    return termsRead;
                }

                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the home-page actions in a fixed order, adding each one only when CanTakeAction
        /// allows it. ListOrder advances only when an action is added, so the numbers stay
        /// contiguous from 1. For example, with only Bienestar and Odontologia available, they get
        /// 1 and 2.
        /// </summary>
        public static List<HomePageAction> GetUserActions()
        {
            List<HomePageAction> actions = new List<HomePageAction>();
            int listOrder = 1;

            if (CanTakeAction(ActionTypes.Services_LlamandoAlDoctor))
            {
                actions.Add(new HomePageAction
                {
                    ActionType = ActionTypes.Services_LlamandoAlDoctor,
                    IconSource = "logo_doctorenvivo.png",
                    LabelText = null,
                    ListOrder = listOrder++
                });
            }

            if (CanTakeAction(ActionTypes.Services_VeterinarioEnLinea))
            {
                actions.Add(new HomePageAction
                {
                    ActionType = ActionTypes.Services_VeterinarioEnLinea,
                    IconSource = "logo_vel.png",
                    LabelText = null,
                    ListOrder = listOrder++
                });
            }

            if (CanTakeAction(ActionTypes.Services_Bienestar))
            {
                actions.Add(new HomePageAction
                {
                    ActionType = ActionTypes.Services_Bienestar,
                    IconSource = "logo_bienestar.png",
                    LabelText = null,
                    ListOrder = listOrder++
                });
            }

            // The first three actions carry no label text; from here on, labels come from
            // TextResources.
            if (CanTakeAction(ActionTypes.Services_SoporteTecnologico))
            {
                actions.Add(new HomePageAction
                {
                    ActionType = ActionTypes.Services_SoporteTecnologico,
                    IconSource = "Icono_SoporteTecnologico.png",
                    LabelText = TextResources.ButtonLabel_SoporteTecnologico,
                    ListOrder = listOrder++
                });
            }

            if (CanTakeAction(ActionTypes.Services_Emergencias))
            {
                actions.Add(new HomePageAction
                {
                    ActionType = ActionTypes.Services_Emergencias,
                    IconSource = "Icono_Referencia.png",
                    LabelText = TextResources.ButtonLabel_Emergencias,
                    ListOrder = listOrder++
                });
            }

            if (CanTakeAction(ActionTypes.Services_Odontologia))
            {
                actions.Add(new HomePageAction
                {
                    ActionType = ActionTypes.Services_Odontologia,
                    IconSource = "Icono_Odontologia.png",
                    LabelText = TextResources.ButtonLabel_Odontologia,
                    ListOrder = listOrder++
                });
            }

            return actions;
        }
    }
}
