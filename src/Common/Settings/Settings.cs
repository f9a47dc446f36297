using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GaldeRix.Common.Settings
{
    /// <summary>
    /// The app's stored values, each a string kept through CrossSettings; empty until written.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        public static string LoginData
        {
            get => AppSettings.GetValueOrDefault(nameof(LoginData), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LoginData), value);
        }

        public static string LastNewVersionCheckTimestamp
        {
            get => AppSettings.GetValueOrDefault(nameof(LastNewVersionCheckTimestamp), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LastNewVersionCheckTimestamp), value);
        }

        public static string LlamandoAlDoctorTermsReadings
        {
            get => AppSettings.GetValueOrDefault(nameof(LlamandoAlDoctorTermsReadings), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LlamandoAlDoctorTermsReadings), value);
        }

        public static string VeterinarioEnLineaTermsReadings
        {
            get => AppSettings.GetValueOrDefault(nameof(VeterinarioEnLineaTermsReadings), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(VeterinarioEnLineaTermsReadings), value);
        }

        public static string Notifications
        {
            get => AppSettings.GetValueOrDefault(nameof(Notifications), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Notifications), value);
        }

        public static string NotificationViews
        {
            get => AppSettings.GetValueOrDefault(nameof(NotificationViews), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(NotificationViews), value);
        }
    }
}
