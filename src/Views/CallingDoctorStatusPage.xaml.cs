using Microsoft.AspNet.SignalR.Client;
using Plugin.Connectivity;
using Plugin.Settings;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Logging;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;
using GaldeRix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorStatusPage : ContentPage
    {
        private HubConnection HubConnection;
        private IHubProxy CallHubProxy;
        private long CurrentDoctorId;
        private List<long> DoctorIds;

        private long SpecialtyId;
        private string ReasonForConsultation;

        private string SessionId;
        private string Token;
        /// <summary>
        /// Each instance of this page has its own timer, which only its own handlers stop and start.
        /// </summary>
        private System.Timers.Timer Timer;
        public bool IsCalling;
        public bool AbortedCall;

        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public CallingDoctorStatusPage(long specialtyId, string reasonForConsultation)
        {
            InitializeComponent();

            SpecialtyId = specialtyId;
            ReasonForConsultation = reasonForConsultation;
            IsCalling = false;
            AbortedCall = false;
            lblCallStatus.Text = TextResources.Label_EstablishingCall;
            btnAbortCall.Text = TextResources.ButtonLabel_AbortCall.ToUpper();
            DoctorIds = new List<long>();

            Timer = new System.Timers.Timer();
            Timer.Elapsed += Timer_Elapsed;
            // 15000 ms gives each doctor 15 seconds to answer before the next doctor is requested.
            // The timer is only started after the CallDoctor invoke succeeds.
            Timer.Interval = 15000;
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The timer is stopped before reconnecting so the same timeout cannot fire again
                // while the next doctor is being looked up.
                Timer.Stop();
                lblCallStatus.Text = TextResources.StatusMessage_LlamandoAlDoctor_CallTimeout;
                // The connection made for the doctor who did not answer is stopped before a new one
                // is opened, so a late reply from that doctor no longer reaches this page.
                HubConnection?.Stop();
                await EstablishConnection();
                return;
            });
        }

        private async void ConfirmCall(string callId)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();

                activityIndicator.IsRunning = false;

                if (HubConnection != null)
                {
                    HubConnection.Stop();
                }

                await Navigation.PushAsync(new CallingDoctorRoomPage(SessionId, Token, callId));
                return;
            });
        }

        private void DeclineCall(string obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();
                activityIndicator.IsRunning = false;

                if (HubConnection != null)
                {
                    HubConnection.Stop();
                }

                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_DeclinedCall, TextResources.AlertButton_Ok.ToUpper());
                await Navigation.PopAsync();
                return;
            });
        }

        private async Task EstablishConnection()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                activityIndicator.IsRunning = false;
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                await Navigation.PopAsync();
                return;
            }

            try
            {
                // DoctorIds holds every doctor already tried, so this lookup should not return one
                // of them again. A null result or an id of 0 means no doctor is left.
                var availableDoctor = await MelService.GetMedicoEnLineaAvailableDoctor(SpecialtyId, SessionHelper.LoginData.idcliente, DoctorIds);

                // A cancel during the lookup has already left the page.
                if (AbortedCall)
                    return;

                if (availableDoctor == null || availableDoctor.idmedico == 0)
                {
                    activityIndicator.IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_NoDoctorsAvailable, TextResources.AlertButton_Ok.ToUpper());
                    LogManager.SaveMedicoEnLineaLog(SessionHelper.LoginData.idcliente, "7", SessionHelper.LoginData.nombre, SessionHelper.LoginData.apellido, SessionHelper.LoginData.documento, string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation, SpecialtyId, LogTypes.MEDICO_NO_DISPONIBLE);
                    await Navigation.PopAsync();
                    return;
                }

                CurrentDoctorId = availableDoctor.idmedico;

                // The id is only added if missing, so the exclusion list has no duplicates even if
                // the service returns a doctor again.
                if (!DoctorIds.Any(x => x == availableDoctor.idmedico))
                {
                    DoctorIds.Add(availableDoctor.idmedico);
                }

                var sesionData = await WebRTCService.GetSessionData();
                if (sesionData == null)
                {
                    activityIndicator.IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                    await Navigation.PopAsync();
                    return;
                }

                // These values are kept in fields because ConfirmCall passes them to the call room
                // page.
                SessionId = sesionData.SessionId;
                Token = sesionData.Token;

                var queryString = new Dictionary<string, string>();
                queryString.Add("userId", SessionHelper.LoginData.idcliente.ToString());
                queryString.Add("appId", "7");

                // This check lets a timeout that fires after the user aborted finish without
                // ringing another doctor.
                if (!AbortedCall)
                {
                    HubConnection = new HubConnection(Constants.CallingDoctorHubUrl, queryString);
                    CallHubProxy = HubConnection.CreateHubProxy("LlamandoAlDoctorHub");
                    // The connection is awaited without blocking the UI thread. A failed start
                    // surfaces here as an exception and goes to the catch below.
                    await HubConnection.Start();

                    // A cancel while the hub was connecting has already stopped it and left the page.
                    if (AbortedCall)
                        return;

                    // The handlers are registered before CallDoctor is invoked, so an immediate
                    // confirm or decline is not missed.
                    CallHubProxy.On<string>("confirmCall", callId => ConfirmCall(callId));
                    CallHubProxy.On<string>("declineCall", DeclineCall);

                    // The argument order must match the server hub's CallDoctor signature. A blank
                    // reason is sent as "-" and a missing phone number as an empty string.
                    await CallHubProxy.Invoke("CallDoctor", CurrentDoctorId.ToString(), sesionData.SessionId, sesionData.Token, SessionHelper.LoginData.idcliente, SessionHelper.LoginData.nombre, SessionHelper.LoginData.apellido, string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation, "7", SessionHelper.LoginData.documento, SessionHelper.LoginData.telefono ?? string.Empty);
                    Timer.Start();
                }
            }
            catch (Exception)
            {
                activityIndicator.IsRunning = false;
                Timer.Stop();

                if (HubConnection != null)
                {
                    HubConnection.Stop();
                }

                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_LLamandoAlDoctor_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                await Navigation.PopAsync();
            }
        }

        protected override async void OnAppearing()
        {
            // OnAppearing also runs again when the user returns from the call room, and IsCalling
            // stops a second call from being placed.
            if (!IsCalling)
            {
                IsCalling = true;
                activityIndicator.IsRunning = true;
                await EstablishConnection();
            }
            base.OnAppearing();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Leaving the page (back) removes it from the navigation: the call attempt ends with
            // it, so no timeout rings a further doctor from a page no longer shown.
            if (Parent == null)
            {
                AbortedCall = true;
                Timer.Stop();
                HubConnection?.Stop();
            }
        }

        private async void btnDeclineCall_Clicked(object sender, EventArgs e)
        {
            // This is set first, so a timeout already in progress will not open a new call.
            AbortedCall = true;
            Timer.Stop();
            activityIndicator.IsRunning = false;

            if (HubConnection != null)
            {
                // A proxy is only created here if none exists. AbortCall is then sent to the
                // doctor currently being rung, and the connection is closed after that.
                if (CallHubProxy == null)
                {
                    CallHubProxy = HubConnection.CreateHubProxy("LlamandoAlDoctorHub");
                }

                try
                {
                    await CallHubProxy.Invoke("AbortCall", CurrentDoctorId.ToString());
                }
                catch (Exception)
                {
                    // A connection that is closed or dropped cannot carry the abort; the call is
                    // still cancelled here and the connection stopped below.
                }
                HubConnection.Stop();
            }

            await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_DeclinedCallByUser, TextResources.AlertButton_Ok.ToUpper());
            await Navigation.PopAsync();
        }
    }
}
