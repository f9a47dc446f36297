/*
 * Shows the terms that come before the calling-doctor flow, with its labels filled from text
 * resources. The continue button stays disabled until the accept switch is on; pressing it records
 * the reading in the session and pushes the specialty selection page. Tapping the title icon goes
 * home, and each appearance reloads the main page's menu items behind a loading dialog.
 */
using Acr.UserDialogs;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorTermsAndConditionsPage : ContentPage
    {
        /// <summary>
        /// The cast gives null when the app's main page is not a MainPage, and GoToHomePage and
        /// OnAppearing would then throw.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public CallingDoctorTermsAndConditionsPage()
        {
            InitializeComponent();

            lblTitle.Text = TextResources.CallingDoctorTermsAndConditions_Title;
            lblTermsAndConditions1.Text = TextResources.CallingDoctorTermsAndConditions_Text_1;
            lblTermsAndConditions2.Text = TextResources.CallingDoctorTermsAndConditions_Text_2;
            lblTermsAndConditions3.Text = TextResources.CallingDoctorTermsAndConditions_Text_3;
            btnContiniue.Text = TextResources.ButtonLabel_Continue.ToUpper();
            lblAcceptTermsAndConditions.Text = TextResources.Label_CallingDoctorTermsAndConditions_Accept;

            // The button only becomes enabled through the switch handler below.
            btnContiniue.IsEnabled = false;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    GoToHomePage();
                })
            });
        }

        async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        async void btnContiniue_Clicked(object sender, System.EventArgs e)
        {
            SessionHelper.SaveLlamandoAlDoctorTermsReading();
            await Navigation.PushAsync(new CallingDoctorSelectSpecialtyPage());
        }

        void swAcceptTermsAndConditions_Toggled(object sender, ToggledEventArgs e)
        {
            // Toggles from any sender that is not a Switch leave the button unchanged.
            if (!(sender is Switch switchSender))
                return;

            btnContiniue.IsEnabled = switchSender.IsToggled;

        }

        protected override async void OnAppearing()
        {
            // Disposing the loading handle closes the dialog after the menu loads, or if loading
            // throws.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                await RootPage.LoadMenuItems();
            }
        }

    }
}
