/*
 * Drives a logged-in member's notifications through pushes, the bell list, the notification page
 * and the delete confirmation. A push sent to another member id must not appear in the list. The
 * notification pushed first is later reopened by the id the device printed for it. After logout a
 * fresh push is opened, and its close button leads to Login instead of Home.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace GaldeRix.Tests
{
    [Collection("app")]
    public class NotificationTests
    {
        readonly AppHarness app;

        public NotificationTests(AppHarness app)
        {
            this.app = app;
        }

        // The member's notifications, newest first and unread marked; reading one marks it
        // read; deleting it removes it; a tapped notification opens it, logged in (closing goes
        // Home) and logged out (closing goes to Login).
        [Fact]
        public void NotificationsAreListedReadDeletedAndOpenedFromThePhone()
        {
            using var s = app.Open();
            s.Do("type tbxLastName gomez");
            s.Do("type tbxIdentifier 27333444");
            s.Do("tap btnLogin");
            string first = Id(s.Do("push 2001 Primero | Uno"));
            s.Do("push 2001 Segundo | Dos");
            // Goes to member 1001, so the list below must hold only this member's two pushes.
            s.Do("push 1001 Ajeno | Otro socio");

            string list = s.Do("tap imgNotificationIcon");
            Assert.Contains("notificationsListView: 2 rows", list);
            // The newest push is row 1, and ● marks it unread.
            Assert.Contains("1) Segundo | Dos | ●", list);
            Assert.Contains("2) Primero | Uno | ●", list);
            string read = s.Do("select notificationsListView 1");
            Assert.Contains("== NotificationPage", read);
            Assert.Contains("lblText: Dos", read);
            // After reading, the row ends right after its text with no ● mark; carriage returns
            // are removed so the newline match works on any line ending.
            Assert.Contains("1) Segundo | Dos\n", s.Do("back").Replace("\r", ""));

            s.Do("select notificationsListView 1");
            s.Do("tap btnDelete");
            list = s.Do("accept");
            Assert.Contains("notificationsListView: 1 rows", list);
            Assert.Contains("1) Primero | Uno", list);

            Assert.Contains("lblTitle: Primero", s.Do("open " + first));
            Assert.Contains("== HomePage", s.Do("tap btnClose"));

            // For this member, row 8 followed by accept logs out, as the later Login assert shows.
            s.Do("select ListViewMenu 8");
            s.Do("accept");
            string later = Id(s.Do("push 2001 Tercero | Tres"));
            string opened = s.Do("open " + later);
            Assert.Contains("== NotificationPage", opened);
            Assert.Contains("lblTitle: Tercero", opened);
            Assert.Contains("== Login ==", s.Do("tap btnClose"));
        }

        /// <summary>
        /// Takes the id from the device line printed on a push; the result is empty when the screen
        /// has no such line.
        /// </summary>
        static string Id(string screen) => Regex.Match(screen, @"\[device\] notification (\S+):").Groups[1].Value;
    }
}
