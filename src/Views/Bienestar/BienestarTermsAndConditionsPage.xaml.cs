/*
 * Shows a terms-and-conditions screen whose Continue button stays disabled until the accept switch
 * is on. Pressing Continue records through SessionHelper that the terms were read, then pushes the
 * specialty-selection page. All labels are filled from resource strings at construction, and
 * tapping the title icon sends the app's root page to its home page. Each time the page appears,
 * it asks the root page to reload its menu items behind a loading dialog.
 */
using Acr.UserDialogs;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarTermsAndConditionsPage : ContentPage
    {
        #region PROPERTIES

        /// <summary>
        /// Resolved on each access from the current application main page; the cast gives null when
        /// that page is not a MainPage.
        /// </summary>
        MainPage RootPage => (Application.Current.MainPage as MainPage);

        #endregion "PROPERTIES"

        #region CONSTRUCTORS

        public BienestarTermsAndConditionsPage()
        {
            InitializeComponent();

            // Both methods use controls created by InitializeComponent, so they must run after it.
            LoadText();
            LoadUi();
        }

        #endregion "CONSTRUCTORS"

        #region METHODS

        private void LoadText()
        {
            this.lblTitle.Text = TextResources.CallingDoctorTermsAndConditions_Title;
            this.lblTermsAndConditions1.Text = TextResources.CallingDoctorTermsAndConditions_Text_1;
            this.lblTermsAndConditions2.Text = TextResources.CallingDoctorTermsAndConditions_Text_2;
            this.lblTermsAndConditions3.Text = TextResources.CallingDoctorTermsAndConditions_Text_3;
            this.btnContiniue.Text = TextResources.ButtonLabel_Continue.ToUpper();
            this.lblAcceptTermsAndConditions.Text = TextResources.Label_CallingDoctorTermsAndConditions_Accept;
        }

        private void LoadUi()
        {
            // Continue starts disabled, so it can only be pressed after the accept switch has been
            // turned on.
            btnContiniue.IsEnabled = false;

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    GoToHomePage();
                })
            };
            imgTitleIcon.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Called from the tap command, which cannot await, so navigation finishes after the tap
        /// handler has returned.
        /// </summary>
        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        #endregion "METHODS"

        #region EVENTS

        private async void btnContiniue_Clicked(object sender, EventArgs e)
        {
            // The read flag is saved before the push starts.
            SessionHelper.SaveLlamandoAlDoctorTermsReading();
            await Navigation.PushAsync(new BienestarSelectSpecialtyPage());
        }

        private void swAcceptTermsAndConditions_Toggled(object sender, ToggledEventArgs e)
        {
            var asSwitch = sender as Switch;
            if (asSwitch == null)
                return;

            // Follows the switch both ways, so turning it off disables Continue again.
            btnContiniue.IsEnabled = asSwitch.IsToggled;
        }

        protected override async void OnAppearing()
        {
            // The dialog is disposed when the using block ends, so it closes once LoadMenuItems
            // completes or throws.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                await RootPage.LoadMenuItems();
            }
        }

        #endregion "EVENTS"
    }
}
