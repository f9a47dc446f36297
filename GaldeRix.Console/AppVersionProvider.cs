// The app's platform head: the installed app's version (the head assembly's <Version>), as the
// Android head reads its package's version name.
using System.Reflection;
using GaldeRix.Common.DependencyServices;

namespace GaldeRix.Console
{
    public class AppVersionProvider : IAppVersionProvider
    {
        public string GetAppVersion()
            => (typeof(AppVersionProvider).Assembly.GetName().Version ?? new System.Version(1, 0, 0)).ToString(3);
    }
}
