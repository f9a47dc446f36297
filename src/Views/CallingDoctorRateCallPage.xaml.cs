/*
 * Lets the user rate a finished call: each rating button's CommandParameter string is parsed to a
 * short and sent with the stored call id to MelService, then an alert confirms and the app returns
 * home. Tapping the title icon also returns home. If parsing, sending or alerting throws, the
 * catch skips any remaining steps and still returns home.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GaldeRix.Common.Resources;
using GaldeRix.Services;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorRateCallPage : ContentPage
    {
        public CallingDoctorRateCallPage(long callId)
        {
            this.InitializeComponent();

            // Kept for btnRating_Clicked, which sends it with the chosen rating.
            this.CallId = callId;
            this.lblMessage.Text = TextResources.Label_CallingDoctorRateCall_Message;
            this.lblRateCall.Text = TextResources.Label_CallingDoctorRateCall_RateCall;
            this.lblRating1.Text = TextResources.Label_CallingDoctorRateCall_Rating1;
            this.lblRating2.Text = TextResources.Label_CallingDoctorRateCall_Rating2;
            this.lblRating3.Text = TextResources.Label_CallingDoctorRateCall_Rating3;
            this.lblRating4.Text = TextResources.Label_CallingDoctorRateCall_Rating4;
            this.lblRating5.Text = TextResources.Label_CallingDoctorRateCall_Rating5;

            this.imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { this.GoToHomePage(); }) });
        }

        /// <summary>
        /// The as-cast gives null when the application's main page is not a MainPage.
        /// </summary>
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        private long CallId { get; set; }

        private async void GoToHomePage()
        {
            await this.RootPage.GoToHomePage();
        }

        private async void btnRating_Clicked(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button == null)
                return;

            try
            {
                // A CommandParameter of "4" gives rating 4; a null or non-numeric parameter makes
                // Parse throw, so the catch goes home without sending.
                short rating = short.Parse(button.CommandParameter as string);
                await MelService.RateMedicoEnLineaCall(this.CallId, rating);
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                                                                TextResources.StatusMessage_LlamandoAlDoctor_RateCallSuccess,
                                                                TextResources.AlertButton_Ok.ToUpper());

                // Reached only after the user dismisses the success alert.
                this.GoToHomePage();
            }
            catch
            {
                this.GoToHomePage();
            }
        }

        protected override async void OnAppearing()
        {
        }
    }
}
