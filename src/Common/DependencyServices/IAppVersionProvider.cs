/*
 * Contract for reading the running app's version; SessionHelper resolves it through
 * DependencyService to notice app updates.
 */
namespace GaldeRix.Common.DependencyServices
{
    public interface IAppVersionProvider
    {
        string GetAppVersion();
    }
}
