/*
 * Shows localized terms for calling a vet and keeps the continue button disabled until the accept
 * switch is on. Continuing records in the session that the terms were read, then pushes the
 * pet-selection page. Tapping the title icon goes home through the application's main page.
 */
using GaldeRix.Views.VEL;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingVetTermsAndConditionsPage : ContentPage
    {
        /// <summary>
        /// Null when the current main page is not a MainPage; GoToHomePage relies on it being one.
        /// </summary>
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public CallingVetTermsAndConditionsPage()
        {
            InitializeComponent();

            lblTitle.Text = Common.Resources.TextResources.CallingDoctorTermsAndConditions_Title;
            lblTermsAndConditions1.Text = Common.Resources.TextResources.CallingVetTermsAndConditions_Text_1;
            lblTermsAndConditions2.Text = Common.Resources.TextResources.CallingVetTermsAndConditions_Text_2;
            lblTermsAndConditions3.Text = Common.Resources.TextResources.CallingVetTermsAndConditions_Text_3;
            btnContiniue.Text = Common.Resources.TextResources.ButtonLabel_Continue.ToUpper();
            lblAcceptTermsAndConditions.Text = Common.Resources.TextResources.Label_CallingDoctorTermsAndConditions_Accept;
            // The toggle handler below is the only code here that enables the button.
            btnContiniue.IsEnabled = false;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => GoToHomePage()) });
        }

        async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        private async void btnContiniue_Clicked(object sender, EventArgs e)
        {
            // Saved before navigating, so the reading is recorded even if the push does not
            // complete.
            Common.Helpers.SessionHelper.SaveVeterinarioEnLineaTermsReading();

            await Navigation.PushAsync(new CallingVetSelectPetPage());
        }

        private void swAcceptTermsAndConditions_Toggled(object sender, ToggledEventArgs e)
        {
            if (sender is Switch s)
            {
                // Mirrors the switch both ways, so switching it off again disables continue.
                btnContiniue.IsEnabled = s.IsToggled;
            }
        }

        protected async override void OnAppearing()
        {
        }
    }
}
