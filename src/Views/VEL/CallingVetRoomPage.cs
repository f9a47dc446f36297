using Xamarin.Forms;

namespace GaldeRix.Views.VEL
{
    /// <summary>
    /// The video room of a confirmed vet call.
    /// </summary>
    public class CallingVetRoomPage : CallingDoctorRoomPage
    {
        public CallingVetRoomPage(string sessionId, string token, string callId)
            : base(sessionId, token, callId)
        {
        }

        protected override Page CreateRatePage(long callId)
        {
            return new CallingVetRateCallPage(callId);
        }
    }
}
