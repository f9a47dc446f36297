// Stand-in for Plugin.LatestVersion: the store lists GALDERIX_STORE_VERSION (unset: the installed version).
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public class CrossLatestVersion
    {
        public static CrossLatestVersion Current { get; } = new CrossLatestVersion();

        static Version InstalledVersion => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);

        public Task<bool> IsUsingLatestVersion()
        {
            string store = Environment.GetEnvironmentVariable("GALDERIX_STORE_VERSION");

            if (string.IsNullOrWhiteSpace(store) || !Version.TryParse(store, out Version storeVersion))
                return Task.FromResult(true);

            return Task.FromResult(storeVersion <= InstalledVersion);
        }

        public Task OpenAppInStore()
        {
            // Only prints a line here, where the real plugin opens the app's page in the store.
            Console.WriteLine("[store] app page opened");
            return Task.CompletedTask;
        }
    }
}
