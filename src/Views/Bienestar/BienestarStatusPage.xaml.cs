/*
 * Runs a patient's attempt to reach a doctor over a SignalR hub. On first appearance the page asks
 * the service for an available doctor, fetches WebRTC session data, opens a hub connection,
 * listens for confirmCall and declineCall, invokes CallDoctor and starts a 15-second timer. If the
 * timer fires first, the connection is stopped and EstablishConnection runs again, passing every
 * doctor id already rung. A confirm opens the room page with the session id, token and call id. A
 * decline, an error, no doctor, no network or the user's cancel ends in an alert and a pop, and
 * AbortedCall makes pending awaited steps return early.
 */
using Microsoft.AspNet.SignalR.Client;
using Plugin.Connectivity;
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarStatusPage : ContentPage
    {
        HubConnection HubConnection;
        IHubProxy CallHubProxy;
        long CurrentDoctorId;
        /// <summary>
        /// Ids of the doctors rung from this page, each stored once; the whole list is sent with
        /// every lookup.
        /// </summary>
        List<long> DoctorIds;
        long SpecialtyId;
        string ReasonForConsultation;
        string SessionId;
        string Token;
        private System.Timers.Timer Timer;


        /// <summary>
        /// Set on the first OnAppearing so that showing the page again, for example after returning
        /// from the room page, does not start a second call.
        /// </summary>
        public bool IsCalling;
        /// <summary>
        /// Set by the cancel button or by leaving the page and never cleared, so a page instance
        /// cannot call again once it is aborted.
        /// </summary>
        public bool AbortedCall;

        MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public BienestarStatusPage(long specialtyId, string reasonForConsultation)
        {
            InitializeComponent();
            SpecialtyId = specialtyId;
            ReasonForConsultation = reasonForConsultation;
            IsCalling = false;
            AbortedCall = false;
            lblCallStatus.Text = TextResources.Label_EstablishingCall;
            btnAbortCall.Text = TextResources.ButtonLabel_AbortCall.ToUpper();
            DoctorIds = new List<long>();
            // Each instance of this page has its own timer.
            Timer = new System.Timers.Timer();
            Timer.Elapsed += Timer_Elapsed;
            // 15000 ms gives each doctor 15 seconds to confirm or decline before the next attempt.
            Timer.Interval = 15000;
        }

        /// <summary>
        /// The timer raises Elapsed off the UI thread, so the label and navigation work is posted
        /// to the main thread. The timer is stopped first, and EstablishConnection starts it again
        /// only after CallDoctor has been invoked.
        /// </summary>
        private async void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();
                lblCallStatus.Text = TextResources.StatusMessage_LlamandoAlDoctor_CallTimeout;
                // The connection made for the doctor who did not answer is stopped, so a late
                // reply from that doctor no longer reaches this page.
                HubConnection?.Stop();
                await EstablishConnection();
            });
        }

        /// <summary>
        /// Runs when the hub sends confirmCall. Stopping the timer before the push keeps a timeout
        /// from ringing another doctor while the room page is open; the stored SessionId and Token
        /// are the ones sent in CallDoctor.
        /// </summary>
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
                await Navigation.PushAsync(new BienestarRoomPage(SessionId, Token, callId));
            });
        }
        /// <summary>
        /// Runs when the hub sends declineCall; its string argument is not read.
        /// </summary>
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
            });
        }

        /// <summary>
        /// One call attempt, which can end in three ways. It can leave the page with an alert on no
        /// network, no doctor, no session data or an exception. It can return silently once
        /// AbortedCall is set. Otherwise it leaves a live connection and a running timer.
        /// </summary>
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
                // DoctorIds holds every doctor already tried, including the one whose timeout
                // caused this retry.
                var availableDoctor = await BienestarService.GetMedicoEnLineaAvailableDoctor(SpecialtyId, SessionHelper.LoginData.idcliente, DoctorIds);
                // A cancel during the lookup has already left the page.
                if (AbortedCall)
                    return;
                // A doctor id of 0 is handled the same as no result: the attempt is logged as
                // MEDICO_NO_DISPONIBLE and the page closes.
                if (availableDoctor == null || availableDoctor.idmedico == 0)
                {
                    activityIndicator.IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_NoDoctorsAvailable, TextResources.AlertButton_Ok.ToUpper());
                    LogManager.SaveBienestarLog(SessionHelper.LoginData.idcliente, "7", SessionHelper.LoginData.nombre, SessionHelper.LoginData.apellido, SessionHelper.LoginData.documento, string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation, SpecialtyId, LogTypes.MEDICO_NO_DISPONIBLE);
                    await Navigation.PopAsync();
                    return;
                }

                CurrentDoctorId = availableDoctor.idmedico;
                if (!DoctorIds.Any(x => x == availableDoctor.idmedico))
                {
                    DoctorIds.Add(availableDoctor.idmedico);
                }

                // Session data is fetched again on each attempt, so each doctor is given the
                // session and token current at that time.
                var sessionData = await WebRTCService.GetSessionData();
                if (sessionData == null)
                {
                    activityIndicator.IsRunning = false;
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                    await Navigation.PopAsync();
                    return;
                }

                SessionId = sessionData.SessionId;
                Token = sessionData.Token;

                var queryParams = new Dictionary<string, string> {
                    { "userId", SessionHelper.LoginData.idcliente.ToString() },
                    {  "appId", "7" }
                };
                // The flag is checked again because the user may have cancelled during the
                // session-data request.
                if (!AbortedCall)
                {
                    HubConnection = new HubConnection(Constants.BienestarHubUrl, queryParams);
                    CallHubProxy = HubConnection.CreateHubProxy("LlamandoAlDoctorHub");
                    // Start() is awaited, so the UI thread is not blocked while the hub connects;
                    // a failed start lands in the catch below.
                    await HubConnection.Start();
                    // A cancel while the hub was connecting has already stopped it and left the page.
                    if (AbortedCall)
                        return;

                    // The handlers belong to this new connection. A connection stopped after a
                    // timeout no longer delivers confirmCall or declineCall to this page.
                    CallHubProxy.On<string>("confirmCall", (callId) => ConfirmCall(callId));
                    CallHubProxy.On<string>("declineCall", (callId) => DeclineCall(callId));

                    // A blank reason is sent as "-" and a null phone as an empty string. The same
                    // "7" is used as appId in the query string.
                    await CallHubProxy.Invoke("CallDoctor", CurrentDoctorId.ToString(), sessionData.SessionId, sessionData.Token, SessionHelper.LoginData.idcliente, SessionHelper.LoginData.nombre, SessionHelper.LoginData.apellido, string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation, "7", SessionHelper.LoginData.documento, (SessionHelper.LoginData.telefono ?? string.Empty));
                    // The timeout clock starts only after CallDoctor succeeds. An exception before
                    // this point leaves the timer stopped.
                    Timer.Start();
                }
            }
            catch (Exception)
            {
                // Any failure in the lookup, session fetch, hub start or invoke ends here. The
                // timer and connection are stopped before the page is popped.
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

        /// <summary>
        /// The IsCalling guard makes the call start only once, however many times the page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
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

        /// <summary>
        /// AbortedCall is set before anything else, so an EstablishConnection still awaiting
        /// returns without ringing. If a connection exists, AbortCall is sent for the current
        /// doctor, creating the proxy if needed, and then the connection is stopped.
        /// </summary>
        private async void btnDeclineCall_Clicked(object sender, EventArgs e)
        {
            AbortedCall = true;
            Timer.Stop();
            activityIndicator.IsRunning = false;
            if (HubConnection != null)
            {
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
