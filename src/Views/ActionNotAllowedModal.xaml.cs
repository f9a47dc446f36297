/*
 * A modal page that shows localized close and "service not allowed" texts, keeping the given
 * action type's integer value, and pops itself off the modal stack when the close button or logo
 * is tapped.
 */
using GaldeRix.Common.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TR = GaldeRix.Common.Resources.TextResources;

namespace GaldeRix.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionNotAllowedModal : ContentPage {
        /// <summary>
        /// The as-cast yields null when the application's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        private int ServiceId { get; set; }

        public ActionNotAllowedModal(ActionTypes actionType) {
            InitializeComponent();
            this.ServiceId = (int)actionType;
            btnClose.Text = TR.ButtonLabel_Close;
            lblMessage.Text = TR.Label_ServiceNotAllowed;
            // The logo tap reuses the close handler, passing nulls because the handler ignores its
            // arguments.
            imgLogo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { btnClose_Clicked(null, null); }) });
        }

        async void btnClose_Clicked(object sender, System.EventArgs e) {
            // Assumes this page was pushed with PushModalAsync, so popping removes it.
            await Navigation.PopModalAsync();
        }
    }
}
