/*
 * End-to-end checks of the home screen and side menu, driven through a scripted session with
 * typed, tapped and selected commands, each returning the printed screen that the asserts search.
 * The home test compares the tile lists of two members and then follows a tile, the bell and the
 * assistance call. The menu test starts its own server, walks the menu rows, and then restarts
 * that server with a smaller plan to show that the menu built at login refuses the lost service.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace GaldeRix.Tests
{
    [Collection("app")]
    public class HomeAndMenuTests
    {
        readonly AppHarness app;

        public HomeAndMenuTests(AppHarness app)
        {
            this.app = app;
        }

        /// <summary>
        /// Fills both login fields in order and returns the screen printed after the login tap,
        /// which is Home for the members used here.
        /// </summary>
        static string LogIn(AppHarness.Session s, string surname, string document)
        {
            s.Do("type tbxLastName " + surname);
            s.Do("type tbxIdentifier " + document);
            return s.Do("tap btnLogin");
        }

        // A tile per allowed service (a full member against a few-services one), a tile opens
        // its service, the bell opens the notifications, medical assistance dials once confirmed.
        [Fact]
        public void HomeShowsTheAllowedServicesAndItsActions()
        {
            // The few-services member is checked in a separate one-shot script run, keeping only
            // the screen printed after the login tap, so the interactive session below starts
            // logged out.
            string few = AppHarness.ScreenAfter(app.Run("type tbxLastName gomez\ntype tbxIdentifier 27333444\ntap btnLogin"), "tap btnLogin");
            Assert.Equal(new[] { "Icono_SoporteTecnologico.png", "Icono_Referencia.png" }, Tiles(few));

            using var s = app.Open();
            string home = LogIn(s, "perez", "20111222");
            Assert.Equal(new[] { "logo_doctorenvivo.png", "logo_vel.png", "logo_bienestar.png", "Icono_SoporteTecnologico.png",
                "Icono_Referencia.png", "Icono_Odontologia.png" }, Tiles(home));

            // Tiles print a bracketed number before their image name; this picks the number for
            // the Referencia tile so it can be tapped by that number.
            string tile = Regex.Match(home, @"\[(\d+)\] tile: Icono_Referencia\.png").Groups[1].Value;
            string services = s.Do("tap " + tile);
            Assert.Contains("== ServicesPage", services);
            Assert.Contains("Emergencia médica", services);
            // Goes back to Home so the bell icon is on screen for the next tap.
            s.Do("back");
            Assert.Contains("== NotificationListPage", s.Do("tap imgNotificationIcon"));
            s.Do("tap imgTitleIcon");
            Assert.Contains("central de asistencia médica", s.Do("tap btnCallMedicalAssistance"));
            // The dialer only appears after the confirmation is accepted, not on the first tap.
            Assert.Contains("[dialer] 08105550100", s.Do("accept"));
        }

        /// <summary>
        /// Collects the image names after each "] tile: " in screen order, so the asserts also
        /// check the tiles' order; a screen without tiles gives an empty array.
        /// </summary>
        static string[] Tiles(string screen)
        {
            var tiles = Regex.Matches(screen, @"\] tile: (\S+)");
            var names = new string[tiles.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = tiles[i].Groups[1].Value;
            return names;
        }

        // Each menu entry opens its screen; a service the plan loses during the session (the
        // server restarted without it, the login refreshed on saving member data) opens
        // ActionNotAllowedModal from the menu built at login; log out asks first. Runs on a server of
        // its own, so the shared one keeps its data.
        [Fact]
        public void SideMenuOpensEachScreenAndRefusesALostService()
        {
            // The app is pointed at this private server through GALDERIX_SERVER, so the seed
            // change below never reaches the shared server.
            string url = AppHarness.FreeUrl();
            var server = AppHarness.StartServer(url);
            try
            {
                using var s = app.Open(null, "GALDERIX_SERVER=" + url);
                LogIn(s, "perez", "20111222");
                string menu = s.Do("menu");
                Assert.Contains("list ListViewMenu: 14 rows", menu);
                // Holds one entry per menu row from 1 to 13; row 2 is null and only skipped, and
                // row 14 is log out, which is checked at the end.
                string[] pages = { "HomePage", null, "CallingDoctorUserDataPage", "CallingVetUserDataPage", "BienestarSelectServicePage",
                    "ServicesPage", "ServicesPage", "ServicesPage", "CatalogsPage", "MyPetsPage", "MyFamilyPage", "MyCredentialPage",
                    "NotificationListPage" };
                for (int row = 1; row <= pages.Length; row++)
                    if (pages[row - 1] != null)
                        Assert.Contains("== " + pages[row - 1], s.Do("select ListViewMenu " + row));

                // Opens the member-data screen so its continue button can save after the restart.
                s.Do("select ListViewMenu 3");
                server.Kill(true);
                // Waits for the old process to end before a new server is started on the same url.
                server.WaitForExit();
                // The seed is rewritten so this member's module list loses 20 while the other
                // fields stay the same; the replace only takes effect if the quoted text matches
                // the seed exactly.
                server = AppHarness.StartServer(url, seed => seed.Replace("[1, 2, 3, 4, 16, 20], \"idcallcenter\": 1, \"aceptoterminos\": 1, \"aceptafamiliares\": 1",
                    "[1, 2, 3, 4, 16], \"idcallcenter\": 1, \"aceptoterminos\": 1, \"aceptafamiliares\": 1"));
                Assert.DoesNotContain("alert", s.Do("tap btnContiniue"));
                // The menu still lists Bienestar after the refresh, because it was built at login
                // and not rebuilt.
                Assert.Contains("5) Bienestar", s.Do("menu"));
                Assert.Contains("== ActionNotAllowedModal", s.Do("select ListViewMenu 5"));
                Assert.DoesNotContain("ActionNotAllowedModal", s.Do("tap btnClose"));

                Assert.Contains("alert \"Cerrar sesión\"", s.Do("select ListViewMenu 14"));
                Assert.Contains("== Login ==", s.Do("accept"));
            }
            finally
            {
                // Kills whichever server is current, either the first one or the restarted one,
                // even when an assert fails.
                server.Kill(true);
            }
        }
    }
}
