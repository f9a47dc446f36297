// The app's platform head: push registration and receipt, as the Android head's notification hub
// registration and push receiver: once registered, each push that reaches the phone is stored for
// the app and shown in the status bar with its id (`open ID` taps it).
using System.Linq;
using GaldeRix.Common.DependencyServices;
using GaldeRix.Common.PushNotifications;
using Xamarin.Forms.Platform.Console;

namespace GaldeRix.Console
{
    public class NotificationHubRegistration : INotificationHubRegistration
    {
        static bool registered;

        public void Register()
        {
            if (registered)
                return;
            registered = true;
            Phone.PushReceived += OnPushReceived;
            Phone.Say("registered for push notifications");
        }

        static void OnPushReceived(PushMessage push)
        {
            string id = PushNotificationRepository.Save(push.Title, push.Text, push.UserIds?.ToList());
            Phone.Notify(id, push.Title, push.Text);
        }
    }
}
