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

        // Logged out → Login; call centre 3 without accepted terms → general terms, also on
        // the next start; accepting saves on the server and leads on; logged in → Home.
        [Fact]
        public void StartLeadsToLoginTermsOrHome()
        {
            using var s = app.Open();
            Assert.Contains("== Login ==", s.First);
            s.Do("type tbxLastName fernandez");
            s.Do("type tbxIdentifier 30555666");
            Assert.Contains("== TermsAndConditionsPage ==", s.Do("tap btnLogin"));
            Assert.Contains("btnContiniue: CONTINUAR (disabled)", s.Do("restart"));
            s.Do("toggle swAcceptTermsAndConditions");
            Assert.Contains("== HomePage ==", s.Do("tap btnContiniue"));
            Assert.Contains("aceptoterminos idcliente=3001: terms accepted by 3001", app.ServerLog);
            string home = s.Do("restart");
            Assert.Contains("== HomePage ==", home);
            Assert.Contains("tile: logo_doctorenvivo.png", home);
        }

        // The store's newer version offers an update; the version is shown; empty fields and
        // an unknown member are refused; logging in registers for pushes; a push kept unread raises
        // an alert on Home at the next login.
        [Fact]
        public void LogInChecksTheFieldsRegistersForPushesAndWarnsOfUnread()
        {
            using var s = app.Open(null, "GALDERIX_STORE_VERSION=9.9");
            Assert.Contains("label lblAppVersion: v1.0.0", s.First);
            Assert.Contains("Hay una nueva versión de la aplicación disponible", s.First);
            Assert.Contains("[store] app page opened", s.Do("accept"));

            Assert.Contains("Debe ingresar su apellido.", s.Do("tap btnLogin"));
            s.Do("accept");
            s.Do("type tbxLastName gomez");
            Assert.Contains("Debe ingresar su número de documento", s.Do("tap btnLogin"));
            s.Do("accept");
            s.Do("type tbxIdentifier 99999999");
            Assert.Contains("Los datos ingresados no son válidos", s.Do("tap btnLogin"));
            s.Do("accept");
            Assert.Contains("apellido=gomez documento=99999999: no member", app.ServerLog);

            s.Do("type tbxIdentifier 27333444");
            string home = s.Do("tap btnLogin");
            Assert.Contains("[device] registered for push notifications", home);
            Assert.DoesNotContain("alert", home);
            Assert.Contains("[device] notification", s.Do("push 2001 Aviso | Texto del aviso"));
            s.Do("select ListViewMenu 8");
            Assert.Contains("== Login ==", s.Do("accept"));
            s.Do("type tbxLastName gomez");
            s.Do("type tbxIdentifier 27333444");
            home = s.Do("tap btnLogin");
            Assert.Contains("== HomePage ==", home);
            Assert.Contains("Tiene notificaciones sin leer.", home);
        }
    }
}
