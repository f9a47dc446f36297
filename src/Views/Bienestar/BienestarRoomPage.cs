using Xamarin.Forms;

namespace GaldeRix.Views.Bienestar
{
    /// <summary>
    /// The video room of a confirmed wellness call.
    /// </summary>
    public class BienestarRoomPage : CallingDoctorRoomPage
    {
        public BienestarRoomPage(string sessionId, string token, string callId)
            : base(sessionId, token, callId)
        {
        }

        protected override Page CreateRatePage(long callId)
        {
            return new BienestarRateCallPage(callId);
        }
    }
}
