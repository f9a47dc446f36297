// Stand-in for the OpenTok video SDK and the phone's camera and microphone, behind IOpenTokService:
// permissions are always granted; a video session starts only when ApiKey, SessionId and UserToken
// are all set; starting and ending a session are said on standard output.
using System;
using System.Threading.Tasks;
using GaldeRix.Common.OpenTok;

namespace OpenTok
{
    public class PlatformOpenTokService : IOpenTokService
    {
        public string ApiKey { get; set; }
        public string SessionId { get; set; }
        public string UserToken { get; set; }

        /// <summary>True while a video session is up.</summary>
        public bool IsSessionStarted { get; private set; }

        public Task<bool> CheckPermissions() => Task.FromResult(true);

        public bool TryStartSession()
        {
            if (string.IsNullOrWhiteSpace(ApiKey) || string.IsNullOrWhiteSpace(SessionId) || string.IsNullOrWhiteSpace(UserToken))
            {
                Console.WriteLine("[video] can't start a video session: ApiKey, SessionId and UserToken must all be set");
                return false;
            }
            if (IsSessionStarted)
                EndSession();
            IsSessionStarted = true;
            Console.WriteLine("[video] video session started: session " + SessionId);
            return true;
        }

        public void EndSession()
        {
            Console.WriteLine(IsSessionStarted
                ? "[video] video session ended: session " + SessionId
                : "[video] video session ended (none was running)");
            IsSessionStarted = false;
        }
    }
}
