/*
 * Shows a screen for rating a finished call, filling its labels from localized text resources and
 * keeping the call id passed to the constructor. Each rating button submits its own
 * CommandParameter as the score for that call, shows a success alert and then returns to the home
 * page. If the rating fails, it returns home without an alert. Tapping the title icon also returns
 * home.
 */
using GaldeRix.Common.Resources;
using GaldeRix.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarRateCallPage : ContentPage
    {
        /// <summary>
        /// Read from the application's current main page each time it is used.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        long CallId { get; set; }

        public BienestarRateCallPage(long callId)
        {
            InitializeComponent();

            CallId = callId;

            lblMessage.Text = TextResources.Label_CallingDoctorRateCall_Message;
            lblRateCall.Text = TextResources.Label_CallingDoctorRateCall_RateCall;
            lblRating1.Text = TextResources.Label_CallingDoctorRateCall_Rating1;
            lblRating2.Text = TextResources.Label_CallingDoctorRateCall_Rating2;
            lblRating3.Text = TextResources.Label_CallingDoctorRateCall_Rating3;
            lblRating4.Text = TextResources.Label_CallingDoctorRateCall_Rating4;
            lblRating5.Text = TextResources.Label_CallingDoctorRateCall_Rating5;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { GoToHomePage(); })
            });
        }

        async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        async void btnRating_Clicked(object sender, EventArgs e)
        {
            var btn = (sender as Button);

            // Ignores events raised by anything other than a Button.
            if (btn == null) return;

            try
            {
                // The CommandParameter must be a numeric string, so "4" becomes 4. A missing or
                // non-numeric value throws, and the catch then skips the service call.
                var rate = Int16.Parse((btn.CommandParameter as string));
                await BienestarService.RateMedicoEnLineaCall(CallId, rate);
                await Application.Current.MainPage.DisplayAlert(
                    TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.StatusMessage_LlamandoAlDoctor_RateCallSuccess,
                    TextResources.AlertButton_Ok.ToUpper());
                // Runs only after the alert is dismissed, because DisplayAlert is awaited.
                GoToHomePage();
            }
            catch (Exception)
            {
                GoToHomePage();
            }
        }

        protected override async void OnAppearing()
        {

        }

    }
}
