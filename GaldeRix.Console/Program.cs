// The app's platform head on the console device: what MainActivity does on Android (init the
// platform, register the app's platform services and plugins, launch the app, with the id of the
// notification it was opened from, if any).
using System.Linq;
using Acr.UserDialogs;
using GaldeRix.Common.DependencyServices;
using GaldeRix.Common.OpenTok;
using OpenTok;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Console;

namespace GaldeRix.Console
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Forms.Init();

            DependencyService.Register<IAppVersionProvider, AppVersionProvider>();
            DependencyService.Register<INotificationHubRegistration, NotificationHubRegistration>();
            CrossOpenTok.Init(() => new PlatformOpenTokService());

            // The loading dialog of the dialogs plugin is drawn over the app while it is up.
            Phone.AddOverlay(() => UserDialogs.Instance.LoadingTitle is string title ? "loading: " + title : null);

            // `open ID` relaunches with the id of the tapped notification, `restart` without one.
            Phone.Run(notificationId => new App(notificationId), args.FirstOrDefault());
        }
    }
}
