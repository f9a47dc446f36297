/*
 * Limits the new-version check to once every 240 minutes by keeping the last check time in
 * Settings as a JSON-serialized UTC DateTime. CheckForNewVersions both answers the question and,
 * when the answer is yes, records the current time, so each true result starts a new window.
 */
using Newtonsoft.Json;
using GaldeRix.Common.DependencyServices;
using GaldeRix.Common.Settings;
using System;
using Xamarin.Forms;

namespace GaldeRix.Common.Helpers
{
    public class AppVersionHelper
    {
        public static bool CheckForNewVersions()
        {
            try
            {
                DateTime currentTimestamp = DateTime.UtcNow;

                if (string.IsNullOrWhiteSpace(Settings.Settings.LastNewVersionCheckTimestamp))
                {
                    // Actualiza la marca de hora para el próximo chequeo.

                    Settings.Settings.LastNewVersionCheckTimestamp = JsonConvert.SerializeObject(currentTimestamp);

                    return true;
                }

                DateTime lastTimestamp = JsonConvert.DeserializeObject<DateTime>(Settings.Settings.LastNewVersionCheckTimestamp);
                TimeSpan timeSpan = currentTimestamp - lastTimestamp;

                // The cast truncates the minutes, so 240.9 elapsed minutes gives 240 and returns
                // false, while 241 minutes returns true.
                if ((int)timeSpan.TotalMinutes > 240)
                {
                    // Actualiza la marca de hora para el próximo chequeo.

                    Settings.Settings.LastNewVersionCheckTimestamp = JsonConvert.SerializeObject(currentTimestamp);

                    return true;
                }

                return false;
            }
            catch
            {
                // A stored timestamp that cannot be read makes every call return false, and the
                // timestamp is not reset.
                return false;
            }
        }
    }
}
