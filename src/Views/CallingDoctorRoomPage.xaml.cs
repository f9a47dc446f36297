using GaldeRix.Common.OpenTok;
using GaldeRix.Common.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    /// <summary>
    /// The video room of a confirmed call. The vet and wellness rooms differ only in the rate page
    /// they open when the call ends.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorRoomPage : ContentPage
    {
        readonly string SessionId;
        readonly string Token;
        readonly string CallId;
        bool SessionStarted;

        public CallingDoctorRoomPage(string sessionId, string token, string callId)
        {
            InitializeComponent();

            SessionId = sessionId;
            Token = token;
            CallId = callId;
            btnEndCall.Text = TextResources.ButtonLabel_AbortCall.ToUpper();
        }

        protected virtual Page CreateRatePage(long callId)
        {
            return new CallingDoctorRateCallPage(callId);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (SessionStarted)
                return;

            IOpenTokService openTok = CrossOpenTok.Current;
            openTok.ApiKey = Constants.OpenTokApiKey;
            openTok.SessionId = SessionId;
            openTok.UserToken = Token;

            SessionStarted = openTok.TryStartSession();

            if (!SessionStarted)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_LlamandoAlDoctor_CouldNotInitializeCall, TextResources.AlertButton_Ok.ToUpper());
                await Navigation.PopAsync();
            }
        }

        private async void btnEndCall_Clicked(object sender, EventArgs e)
        {
            CrossOpenTok.Current.EndSession();

            await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_CallEnded, TextResources.AlertButton_Ok.ToUpper());

            long.TryParse(CallId, out long callId);
            await Navigation.PushAsync(CreateRatePage(callId));
        }
    }
}
