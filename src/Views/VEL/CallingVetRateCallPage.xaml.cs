/*
 * Lets the user rate a call, identified by the id passed to the constructor, and then returns to
 * the home page. The constructor loads label texts from resources and makes the title icon a tap
 * target for going home. A rating button's click handler reads the score from that button, sends
 * it with the stored call id, shows a confirmation alert and then navigates home. Any failure
 * along that path also navigates home.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GaldeRix.Common;
using GaldeRix.Common.Resources;
using System.Runtime.CompilerServices;
using GaldeRix.Services;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingVetRateCallPage : ContentPage
    {
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        private long CallId { get; set; }

        public CallingVetRateCallPage(long callId)
        {
            // Must run first, because it creates the named elements that the label assignments
            // below use.
            InitializeComponent();

            CallId = callId;

            //LOAD LABELS
            lblMessage.Text = TextResources.Label_CallingVetRateCall_Message;
            lblRateCall.Text = TextResources.Label_CallingDoctorRateCall_RateCall;
            lblRating1.Text = TextResources.Label_CallingDoctorRateCall_Rating1;
            lblRating2.Text = TextResources.Label_CallingDoctorRateCall_Rating2;
            lblRating3.Text = TextResources.Label_CallingDoctorRateCall_Rating3;
            lblRating4.Text = TextResources.Label_CallingDoctorRateCall_Rating4;
            lblRating5.Text = TextResources.Label_CallingDoctorRateCall_Rating5;
          
            //EVENTS
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => GoToHomePage()) });
        }

        /// <summary>
        /// Callers do not wait for the navigation to finish.
        /// </summary>
        private async void GoToHomePage() => await RootPage.GoToHomePage();

        private async void btnRating_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;

            if (button == null)
                return;

            try
            {
                // CommandParameter must be a numeric string set per button, for example "4"
                // becomes 4; a null or non-numeric value throws and takes the catch path.
                var value = short.Parse(button.CommandParameter as string);

                await VelService.RateVeterinarioEnLineaCall(CallId, value);

                // Awaiting the alert delays navigation until the user dismisses it.
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_RateCallSuccess, TextResources.AlertButton_Ok.ToUpper());

                GoToHomePage();
            }
            catch
            {
                // If parsing, the rating request or the alert fails, the user returns home without
                // seeing a message.
                GoToHomePage();
            }
        }


        protected override async void OnAppearing()
        {

        }
    }
}
