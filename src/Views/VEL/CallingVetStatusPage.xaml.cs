/*
 * Runs one call attempt from a pet owner to an available vet over a SignalR hub. On first
 * appearance, EstablishConnection asks VelService for a vet, fetches WebRTC session data, opens a
 * new hub connection, registers the confirm, decline and failure handlers, invokes CallVet and
 * starts a 15-second timer. When the timer elapses, the connection is stopped and the lookup runs
 * again with the list of vets already tried. A confirm opens the room page. A decline, a failure,
 * a user cancel or leaving the page stops the timer and the connection. AbortedCall is the shared
 * flag that ends attempts still pending after the page is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Logging;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;
using GaldeRix.Services;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using GaldeRix.Common.Helpers;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingVetStatusPage : ContentPage
    {
        /// <summary>
        /// Connection for the current attempt only; each attempt replaces it, and each exit path
        /// stops it.
        /// </summary>
        private HubConnection HubConnection = null;
        private IHubProxy CallHubProxy = null;

        /// <summary>
        /// Vet rung in the current attempt; it is also the id sent with AbortCall when the user
        /// cancels.
        /// </summary>
        private long CurrentVetId = 0;
        /// <summary>
        /// Every vet returned by a lookup, kept without duplicates and passed to each later lookup,
        /// so after two timeouts it holds two ids.
        /// </summary>
        private List<long> VetIds = null;
        private int PetId = 0;
        private string PetBreed = "";

        private long SpecialtyId = 0;
        private string ReasonForConsultation = "";

        /// <summary>
        /// Taken from the latest attempt's WebRTC session, the same values sent to the vet with
        /// CallVet, and handed to the room page on confirm.
        /// </summary>
        private string SessionId = "";
        private string Token = "";

        /// <summary>
        /// Each instance of this page has its own timer, with that instance's handler subscribed.
        /// </summary>
        private System.Timers.Timer Timer = null;

        /// <summary>
        /// Set on first appearance so that coming back to this page, such as after the room page is
        /// popped, does not start a second call.
        /// </summary>
        public bool IsCalling = false;
        /// <summary>
        /// Set by a user cancel or by removal from navigation; EstablishConnection checks it after
        /// its awaits and stops instead of acting for a page no longer shown.
        /// </summary>
        public bool AbortedCall = false;

        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public CallingVetStatusPage(int petId, string petBreed, long specialtyId, string reasonForConsultation)
        {
            InitializeComponent();

            PetId = petId;
            PetBreed = petBreed;

            SpecialtyId = specialtyId;
            ReasonForConsultation = reasonForConsultation;

            IsCalling = false;
            AbortedCall = false;

            this.lblCallStatus.Text = TextResources.Label_EstablishingCall;
            this.btnAbortCall.Text = TextResources.ButtonLabel_AbortCall.ToUpper();

            VetIds = new List<long>();

            // The timer is created here but started only after CallVet is sent, so each vet's wait
            // covers the ring and not the lookup.
            Timer = new System.Timers.Timer();
            Timer.Elapsed += Timer_Elapsed;
            Timer.Interval = 15000; // 15 segundos.
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is moved to the
        /// main thread before labels are touched. Stopping first keeps the timer from firing again
        /// while the next lookup runs; that lookup then rings another vet or leaves the page if
        /// none is found.
        /// </summary>
        private async void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();
                lblCallStatus.Text = TextResources.StatusMessage_VeterinarioEnLinea_CallTimeout;
                // The connection made for the vet who did not answer is stopped, so a late reply
                // from that vet no longer reaches this page.
                HubConnection?.Stop();
                await EstablishConnection();
            });
        }

        /// <summary>
        /// Hub handlers also run off the UI thread, hence the marshalling. The room page gets the
        /// SessionId and Token stored by this attempt, which match what CallVet sent.
        /// </summary>
        private async void ConfirmCall(string callId)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();
                activityIndicator.IsRunning = false;

                if (HubConnection != null)
                    HubConnection.Stop();

                await Navigation.PushAsync(new CallingVetRoomPage(SessionId, Token, callId));
            });
        }

        /// <summary>
        /// A decline ends the whole attempt instead of ringing another vet; only the timeout moves
        /// on to a further vet.
        /// </summary>
        private void DeclineCall(string obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();
                activityIndicator.IsRunning = false;

                if (HubConnection != null)
                    HubConnection.Stop();

                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_VeterinarioEnLinea_DeclinedCall, TextResources.AlertButton_Ok.ToUpper());

                await Navigation.PopAsync();
            });
        }

        /// <summary>
        /// Same teardown as a decline, but it also writes a failed-call log entry, with "-" as the
        /// reason when none was given.
        /// </summary>
        private void ConnectionFailure(string obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Timer.Stop();
                activityIndicator.IsRunning = false;

                if (HubConnection != null)
                    HubConnection.Stop();

                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_LLamandoAlDoctor_UnknownError, TextResources.AlertButton_Ok.ToUpper());

                LogManager.SaveVeterinarioEnLineaLog(SessionHelper.LoginData.idcliente, "7", SessionHelper.LoginData.nombre, SessionHelper.LoginData.apellido, SessionHelper.LoginData.documento, string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation, SpecialtyId, Common.Enums.LogTypes.LLAMADA_FALLIDA);
                
                await Navigation.PopAsync();
            });
        }

        private async Task EstablishConnection()
        {
            // With no connectivity the page is left without any lookup or log entry.
            if (!CrossConnectivity.Current.IsConnected)
            {
                activityIndicator.IsRunning = false;

                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());

                await Navigation.PopAsync();
                return;
            }

            DoctorData availableVet = null;
            WebRTCSessionData webRTCSessionData = null;
            Dictionary<string, string> queryString = null;

            try
            {
                // The lookup receives every vet tried so far in this page's life.
                availableVet = await VelService.GetVeterinarioEnLineaAvailableVet(SpecialtyId, SessionHelper.LoginData.idcliente, VetIds);

                // A cancel during the lookup has already left the page.
                if (AbortedCall)
                    return;

                // An id of 0 counts as no vet, the same as null. This ends the search with
                // MEDICO_NO_DISPONIBLE logged rather than retrying.
                if (availableVet == null || availableVet.idmedico == 0)
                {
                    activityIndicator.IsRunning = false;
                    
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_VeterinarioEnLinea_NoVetsAvailable, TextResources.AlertButton_Ok.ToUpper());

                    LogManager.SaveVeterinarioEnLineaLog(SessionHelper.LoginData.idcliente, "7", SessionHelper.LoginData.nombre, SessionHelper.LoginData.apellido, SessionHelper.LoginData.documento, string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation, SpecialtyId, LogTypes.MEDICO_NO_DISPONIBLE);
                    
                    await Navigation.PopAsync();
                    return;
                }

                CurrentVetId = availableVet.idmedico;

                // If the service returns a vet already tried, the list stays unchanged and the vet
                // is rung again.
                if (!VetIds.Any(x => x == availableVet.idmedico))
                    VetIds.Add(availableVet.idmedico);

                // Each attempt gets a new WebRTC session, so a vet rung after a timeout is given
                // different session data than the one before.
                webRTCSessionData = await WebRTCService.GetSessionData();                

                if (webRTCSessionData == null) 
                {
                    activityIndicator.IsRunning = false;

                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                    
                    await Navigation.PopAsync();
                    return;
                }

                SessionId = webRTCSessionData.SessionId;
                Token = webRTCSessionData.Token;

                queryString = new Dictionary<string, string> { { "userId", SessionHelper.LoginData.idcliente.ToString() }, { "appId", "7" } };

                if (!AbortedCall)
                {
                    // A new connection is made on every attempt. The one from the previous attempt
                    // was stopped when its timeout elapsed.
                    HubConnection = new HubConnection(Constants.VetCallsHubUrl, queryString);
                    CallHubProxy = HubConnection.CreateHubProxy("VeterinarioHub");

                    // The start is awaited without blocking the UI thread. Handlers are registered
                    // only after it starts, and the call is invoked only after they are registered,
                    // so a reply cannot arrive before its handler exists.
                    await HubConnection.Start();

                    // A cancel while the hub was connecting has already stopped it and left the page.
                    if (AbortedCall)
                        return;

                    CallHubProxy.On<string>("confirmCall", ConfirmCall);
                    CallHubProxy.On<string>("declineCall", DeclineCall);
                    CallHubProxy.On<string>("connectionFailure", ConnectionFailure);

                    // SignalR passes these arguments by position, so their order and count must
                    // match the hub's CallVet method. A blank reason is sent as "-" and a missing
                    // phone as an empty string.
                    await CallHubProxy.Invoke("CallVet",
                                CurrentVetId.ToString(),
                                webRTCSessionData.SessionId,
                                webRTCSessionData.Token,
                                SessionHelper.LoginData.idcliente,
                                SessionHelper.LoginData.nombre,
                                SessionHelper.LoginData.apellido,
                                string.IsNullOrWhiteSpace(ReasonForConsultation) ? "-" : ReasonForConsultation,
                                "7",
                                SessionHelper.LoginData.documento,
                                SessionHelper.LoginData.telefono ?? string.Empty,
                                PetId.ToString(),
                                PetBreed);

                    // Started only after the invoke returns, so the 15 seconds count from the
                    // moment the call reached the hub.
                    Timer.Start();
                }
            }
            catch (Exception)
            {
                // A failure in the lookup, the session fetch, the connect or the invoke ends the
                // attempt the same way: the timer and connection stop, an error is shown and the
                // page is left.
                activityIndicator.IsRunning = false;

                Timer.Stop();
                if (HubConnection != null)
                    HubConnection.Stop();

                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_LLamandoAlDoctor_UnknownError, TextResources.AlertButton_Ok.ToUpper());

                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Only the first appearance starts an attempt; later attempts come from Timer_Elapsed.
        /// base.OnAppearing runs after that first attempt has been awaited.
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

        /// <summary>
        /// Leaving the page (back) removes it from the navigation: the call attempt ends with it,
        /// so no timeout rings a further vet from a page no longer shown.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Parent turns null once the page is removed from the navigation stack, which also
            // happens after this page's own PopAsync calls.
            if (Parent == null)
            {
                AbortedCall = true;
                Timer.Stop();
                HubConnection?.Stop();
            }
        }

        /// <summary>
        /// AbortedCall is set before any await, so an EstablishConnection still in progress sees it
        /// when it resumes and stops.
        /// </summary>
        private async void btnDeclineCall_Clicked(object sender, EventArgs e)
        {
            AbortedCall = true;

            Timer.Stop();
            activityIndicator.IsRunning = false;

            if (HubConnection != null)
            {
                // A proxy is created on the existing connection if none is stored yet, so
                // AbortCall can still be sent for the current vet.
                if (CallHubProxy == null)
                    CallHubProxy = HubConnection.CreateHubProxy("VeterinarioHub");

                try
                {
                    await CallHubProxy.Invoke("AbortCall", CurrentVetId.ToString());
                }
                catch (Exception)
                {
                    // A connection that is closed or dropped cannot carry the abort; the call is
                    // still cancelled here and the connection stopped below.
                }

                HubConnection.Stop();
            }

            // The user sees the cancellation message before the page is left; the hub connection
            // is already stopped at this point.
            await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.StatusMessage_LlamandoAlDoctor_DeclinedCallByUser, TextResources.AlertButton_Ok.ToUpper());

            await Navigation.PopAsync();
        }
    }
}
