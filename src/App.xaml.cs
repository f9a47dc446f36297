/*
 * Starts the Xamarin.Forms app by loading its XAML, then showing a MainPage that receives the
 * optional notification id; the start, sleep and resume hooks do nothing.
 */
using GaldeRix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix
{
    public partial class App : Application
    {
        public App(string notificationId = null)
        {
            InitializeComponent();

            // The id is null unless the caller supplies one.
            MainPage = new MainPage(notificationId);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
