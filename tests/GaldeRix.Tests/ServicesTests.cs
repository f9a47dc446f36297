/*
 * Calls the service classes directly against the shared server: argument checks that throw before
 * any request, server refusals, connection reuse, and when the stored login is refreshed. A static
 * constructor sets up the console Forms platform once and registers the app-version provider
 * before any test runs. The refresh test stores an aged or emptied login and checks whether
 * RefreshLoginData fetched the services again.
 */
using GaldeRix.Common.DependencyServices;
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.SharedTypes;
using GaldeRix.Console;
using GaldeRix.Services;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace GaldeRix.Tests
{
    /// <summary>
    /// The services' argument checks and failure paths, and when the stored login is refreshed,
    /// against the server stand-in.
    /// </summary>
    [Collection("app")]
    public class ServicesTests
    {
        static ServicesTests()
        {
            // The phone's platform is set up on a thread of its own, as the head's main thread.
            var phone = new Thread(Xamarin.Forms.Platform.Console.Forms.Init);
            // Join waits until Init has finished, so the platform is ready before the registration
            // and the tests that follow.
            phone.Start();
            phone.Join();
            DependencyService.Register<IAppVersionProvider, AppVersionProvider>();
        }

        readonly AppHarness app;

        public ServicesTests(AppHarness app)
        {
            this.app = app;
        }

        [Fact]
        public async Task ArgumentsAreCheckedBeforeAnyRequest()
        {
            // A surname of only whitespace counts as missing, giving ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => ServiceDataProvider.ProcessLogin(" ", "20111222"));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => ServiceDataProvider.GetCatalogItems(0));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => ServiceDataProvider.GetCatalogDetails(null, 4, 0));
            await Assert.ThrowsAsync<ArgumentNullException>(() => ServiceDataProvider.CreateRelative(1001, "Pérez", "", "50111222"));
            // A rating of 6 is out of range.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => MelService.RateMedicoEnLineaCall(5001, 6));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => BienestarService.GetMedicoEnLineaAvailableDoctor(11, 0, null));
            await Assert.ThrowsAsync<ArgumentNullException>(() => VelService.UpdateUserPet(701, "Firulais", " ", 1, DateTime.Today, 1));
        }

        [Fact]
        public async Task RefusalsFromTheServerBecomeServiceProviderExceptions()
        {
            await Assert.ThrowsAsync<ServiceProviderException>(() => ServiceDataProvider.DeleteRelative(999999));
            await Assert.ThrowsAsync<ServiceProviderException>(() => VelService.RateVeterinarioEnLineaCall(999999, 3));
            await Assert.ThrowsAsync<ServiceProviderException>(() => BienestarService.RateMedicoEnLineaCall(999999, 3));
            // An unavailable doctor gives null and an unknown member gives idcliente -1; neither
            // throws, unlike the refusals above.
            Assert.Null(await MelService.GetMedicoEnLineaAvailableDoctor(5, 2001, null));
            Assert.Equal(-1, (await ServiceDataProvider.ProcessLogin("Nadie", "10000000")).idcliente);
        }

        [Fact]
        public async Task RepeatedCallsReuseEachServiceConnection()
        {
            int port = new Uri(app.ServerUrl).Port;
            // Counts established TCP connections whose remote port is the server's, before and
            // after the calls.
            int Open() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);

            int before = Open();
            // Four rounds of the five calls; the allowed growth of 0 to 5 is the same for one
            // round or many, so a call that opened a new connection each time would go past it.
            for (int i = 0; i < 4; i++)
            {
                await MelService.GetMedicoEnLineaAvailableSpecialties();
                await BienestarService.GetMedicoEnLineaAvailableSpecialties();
                await VelService.GetVeterinarioEnLineaAvailableSpecialties();
                await ServiceDataProvider.GetCatalogTypes();
                await WebRTCService.GetSessionData();
            }
            // One connection at most per service, however many calls.
            Assert.InRange(Open() - before, 0, 5);
        }

        [Fact]
        public async Task StoredLoginIsRefreshedWhenOldFromAnotherVersionOrForced()
        {
            // gomez's plan holds services 2 and 3.
            LoginData login = await ServiceDataProvider.ProcessLogin("gomez", "27333444");
            Assert.Equal(new[] { 2, 3 }, login.AvailableServices);

            // Stores a fresh login with its services cleared and aged by the given action, then
            // refreshes; services that reappear show that the refresh fetched the login again.
            async Task<bool> Refreshed(Action<LoginData> age, bool force = false)
            {
                LoginData stale = await ServiceDataProvider.ProcessLogin("gomez", "27333444");
                stale.AvailableServices.Clear();
                age(stale);
                SessionHelper.SaveLoginData(stale);
                await SessionHelper.RefreshLoginData(force);
                return SessionHelper.LoginData.AvailableServices.Count > 0;
            }

            // 120.5 minutes old is not refreshed and 122 minutes is, so the age cutoff lies
            // between them.
            Assert.False(await Refreshed(x => x.timestamp = DateTime.UtcNow.AddMinutes(-120.5)));
            Assert.True(await Refreshed(x => x.timestamp = DateTime.UtcNow.AddMinutes(-122)));
            // A login saved by a different app version is refreshed whatever its age, and force
            // refreshes even an unchanged one.
            Assert.True(await Refreshed(x => x.LoginAppVersion = "0.9.0"));
            Assert.True(await Refreshed(x => { }, force: true));
        }
    }
}
