/*
 * Declares a parameterless Register operation that implementations supply for push notification
 * hub registration.
 */
namespace GaldeRix.Common.DependencyServices
{
    public interface INotificationHubRegistration
    {
        void Register();
    }
}
