/*
 * Tests the service pages, catalogs, and the member's pets, relatives and credential by typing
 * whole scripts into the app and reading the screens back. Each test runs one session through the
 * shared harness; order-sensitive checks use InOrder, and others use the screen after a command's
 * last occurrence.
 */
using System;
using Xunit;

namespace GaldeRix.Tests
{
    /// <summary>Services 1-3, catalogs, and the member's pets, family and credential.</summary>
    [Collection("app")]
    public class ContentAndMemberTests
    {
        /// <summary>
        /// Logs in with identifier 20111222, the member whose relative edit is later looked for in
        /// the server log.
        /// </summary>
        const string LogInPerez = "type tbxLastName perez\ntype tbxIdentifier 20111222\ntap btnLogin\n";

        readonly AppHarness app;

        public ContentAndMemberTests(AppHarness app)
        {
            this.app = app;
        }

        /// <summary>Each part appears in the transcript after the one before it.</summary>
        static void InOrder(string transcript, params string[] parts)
        {
            // Each search starts just past the previous match, so a repeated text such as "==
            // ServiceDetailPage" must occur once more per listing; with parts "A","A" the
            // transcript "xA" fails while "AxA" passes.
            int at = 0;
            foreach (string part in parts)
            {
                int next = transcript.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(next >= 0, "not found after position " + at + ": " + part + "\n" + transcript);
                at = next + part.Length;
            }
        }

        [Fact]
        public void ServicesShowTheirTextsAndCallTheirLines()
        {
            string t = app.Run(LogInPerez +
                "tap [5]\ntap btnCaller\n" +
                "menu\nselect ListViewMenu 6\nselect servicesListView 2\ntap btnCaller\n" +
                "menu\nselect ListViewMenu 8\nselect servicesListView 1\ntap btnCaller\n" +
                "menu\nselect ListViewMenu 7\nselect servicesListView 2\ntap btnCaller");

            // The order checked ties each contact line to the detail page opened just before it,
            // not merely to the transcript.
            InOrder(t,
                "== TechnologicalSupportPage", "> tap btnCaller", "[whatsapp] +5491155550100",
                "> select ListViewMenu 6", "Problemas de conexión", "== ServiceDetailPage", "Reinicie el módem", "[whatsapp] +5491100000000",
                "> select ListViewMenu 8", "Emergencia médica", "== ServiceDetailPage", "Ante una emergencia", "[dialer] 08109999999",
                "> select ListViewMenu 7", "Urgencias odontológicas", "== ServiceDetailPage", "Una limpieza y control anual", "[dialer] 08109999999");
        }

        [Fact]
        public void CatalogsLeadThroughSubmenusToFilteredDetails()
        {
            string t = app.Run(LogInPerez +
                "menu\nselect ListViewMenu 9\nselect catalogsListView 1\nback\n" +
                "select catalogsListView 2\nselect catalogItemsListView 1\npick pkrFilters 3");

            // Catalog 1 opens its list directly; after back, catalog 2 leads to a submenu and then
            // to an item's detail.
            Assert.Contains("Farmacia Sur", AppHarness.ScreenAfter(t, "select catalogsListView 1"));
            Assert.Contains("Laboratorios", AppHarness.ScreenAfter(t, "select catalogsListView 2"));
            Assert.Contains("Clínica San Martín", AppHarness.ScreenAfter(t, "select catalogItemsListView 1"));
            string filtered = AppHarness.ScreenAfter(t, "pick pkrFilters 3");
            Assert.Contains("Clínica del Centro", filtered);
            // Filter 3 keeps one clinic and drops the other.
            Assert.DoesNotContain("Clínica San Martín", filtered);
        }

        [Fact]
        public void MemberAddsEditsAndDeletesAPetUpToTwo()
        {
            // The member starts with one pet, so Garfield makes two and the second add must be
            // refused.
            string t = app.Run(LogInPerez +
                "menu\nselect ListViewMenu 10\ntap btnAddPet\npick pkrType 2\ntype tbxName Garfield\ntype tbxBreed Persa\n" +
                "pick pkrGender 2\ndate dpBirthDate 01/02/2021\ntap btnSaveChanges\ntap btnAddPet\naccept\n" +
                "select cvPets 2\ntype tbxName Garfio\ntap btnSaveChanges\nselect cvPets 2\ntap btnDelete\naccept");

            // The last btnAddPet screen is the refused one, which still lists the saved Garfield
            // alongside the limit message.
            string full = AppHarness.ScreenAfter(t, "tap btnAddPet");
            Assert.Contains("GARFIELD | [arrow_right.png] | Persa", full);
            Assert.Contains("máximo de 2 mascotas", full);
            Assert.Contains("GARFIO", AppHarness.ScreenAfter(t, "tap btnSaveChanges"));
            // The last accept confirms deleting pet 2, leaving only the member's first pet.
            string after = AppHarness.ScreenAfter(t, "accept");
            Assert.Contains("cvPets: 1 rows", after);
            Assert.Contains("FIRULAIS", after);
        }

        [Fact]
        public void MemberAddsEditsAndDeletesARelativeUpToThree()
        {
            // Sofia becomes the third relative, so the next add hits the limit of three.
            string t = app.Run(LogInPerez +
                "menu\nselect ListViewMenu 11\ntap btnAddRelative\ntype tbxFirstName Sofia\ntype tbxLastName Perez\n" +
                "type tbxIdentifier 46999888\ntap btnSaveChanges\naccept\ntap btnAddRelative\naccept\n" +
                "select cvRelatives 3\ntype tbxFirstName Sofi\ntap btnSaveChanges\naccept\nselect cvRelatives 3\ntap btnDelete\naccept");

            string full = AppHarness.ScreenAfter(t, "tap btnAddRelative");
            Assert.Contains("Perez, Sofia | [arrow_right.png] | 46999888", full);
            Assert.Contains("máximo de 3 familiares", full);
            // The last selection of row 3 comes after the edit was saved, so it shows the new
            // first name.
            Assert.Contains("tbxFirstName: \"Sofi\"", AppHarness.ScreenAfter(t, "select cvRelatives 3"));
            string after = AppHarness.ScreenAfter(t, "accept");
            Assert.Contains("cvRelatives: 2 rows", after);
            Assert.DoesNotContain("46999888", after);
            // The whole server log is searched, with no mark.
            Assert.Contains("nombrefam=Sofi documentofam=46999888: updated", app.ServerLog);
        }

        [Fact]
        public void RelativeSeesTheirCredentialButNoFamilyEntry()
        {
            // Identifier 40111222 logs in as a relative, for whom menu entry 11 opens the
            // credential.
            string t = app.Run("type tbxLastName perez\ntype tbxIdentifier 40111222\ntap btnLogin\nmenu\nselect ListViewMenu 11");

            Assert.DoesNotContain("Mis familiares", AppHarness.ScreenAfter(t, "menu"));
            string credential = AppHarness.ScreenAfter(t, "select ListViewMenu 11");
            Assert.Contains("== MyCredentialPage", credential);
            Assert.Contains("lblFullName: MARÍA PÉREZ", credential);
            Assert.Contains("lblIdentifier: 40111222", credential);
        }
    }
}
