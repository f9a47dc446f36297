using System.Threading.Tasks;

namespace GaldeRix.Common.OpenTok
{
    /// <summary>
    /// The platform's video call service, handed to CrossOpenTok.Init by the platform head.
    /// </summary>
    public interface IOpenTokService
    {
        string ApiKey { get; set; }
        string SessionId { get; set; }
        string UserToken { get; set; }

        Task<bool> CheckPermissions();
        bool TryStartSession();
        void EndSession();
    }
}
