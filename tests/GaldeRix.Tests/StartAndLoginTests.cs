using Xunit;

namespace GaldeRix.Tests
{
    [Collection("app")]
    public class StartAndLoginTests
    {
        readonly AppHarness app;

        public StartAndLoginTests(AppHarness app)
        {
            this.app = app;
        }

        [Fact]
        public void MemberLogsInAndSeesTheirServices()
        {
            string transcript = app.Run("type tbxLastName gomez\ntype tbxIdentifier 27333444\ntap btnLogin");

            string home = AppHarness.ScreenAfter(transcript, "tap btnLogin");
            Assert.Contains("== HomePage", home);
            Assert.Contains("Soporte tecnológico", home);
            Assert.DoesNotContain("logo_doctorenvivo.png", home);
        }
    }
}
