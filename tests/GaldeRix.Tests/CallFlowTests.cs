/*
 * Drives the console app through the shared harness to test the doctor, vet and wellness call
 * flows, then checks both the printed screens and the shared server's log. Each test notes the
 * log's current length as a mark, runs a whole typed script in one app session, and then cuts the
 * transcript into per-command screens. Call and pet ids are read back out of the log with regex
 * groups and reused in later patterns, so one call can be followed from confirmation to rating.
 * One test instead starts a server of its own and types one command at a time, so it can kill that
 * server mid-call.
 */
using GaldeRix.Common.Exceptions;
using GaldeRix.Services;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GaldeRix.Tests
{
    /// <summary>
    /// Calling a doctor, a vet and a wellness professional, through the app as typed.
    /// </summary>
    [Collection("app")]
    public class CallFlowTests
    {
        /// <summary>
        /// Logs in with identifier 20111222 and taps home entry 2; the server log records this
        /// member as idcliente 1001.
        /// </summary>
        const string Doctor = "type tbxLastName perez\ntype tbxIdentifier 20111222\ntap btnLogin\ntap 2\n";
        /// <summary>
        /// Accepts the terms and continues; the button's name is spelled as the app spells it.
        /// </summary>
        const string Terms = "toggle swAcceptTermsAndConditions\ntap btnContiniue\n";

        readonly AppHarness app;

        public CallFlowTests(AppHarness app)
        {
            this.app = app;
        }

        /// <summary>The screens printed after each occurrence of a command, in order.</summary>
        static string[] Screens(string transcript, string command)
        {
            // Each piece runs from a command up to the next prompt; the "\n" suffix keeps a
            // command such as "tap 2" from also matching "tap 20". Example: "x\n> accept\nA\n>
            // accept\nB" with "accept" gives ["accept\nA", "accept\nB"].
            return transcript.Split("\n> ").Where(s => s.StartsWith(command + "\n")).ToArray();
        }

        /// <summary>The first line of the server's log after mark that matches pattern (waits for late lines).</summary>
        Match Logged(int mark, string pattern)
        {
            // Polls up to 50 times with a 100 ms sleep after each try, so log lines written late
            // by the server are waited for about five seconds.
            Match match = Match.Empty;
            for (int i = 0; i < 50 && !match.Success; i++, Thread.Sleep(100))
                match = Regex.Match(app.ServerLog.Substring(mark), pattern);
            Assert.True(match.Success, "not in the server log: " + pattern + "\n" + app.ServerLog.Substring(mark));
            return match;
        }

        [Fact]
        public void DoctorCallFromMemberDataToRating()
        {
            int mark = app.ServerLog.Length;
            // The first continue uses the invalid email "juan@" and its alert is dismissed before
            // the valid data is typed; the final "tap 2" starts a second call from home.
            string t = app.Run(Doctor + "type tbxEmail juan@\ntap btnContiniue\naccept\n"
                + "type tbxEmail juan.perez@correo.example\ndate dpBirthDate 20/05/1981\ntap btnContiniue\n" + Terms
                + "select specialtiesListView 1\ntype tbxReasonForConsultation dolor de cabeza\ntap btnCall\nwait 4\n"
                + "tap btnEndCall\naccept\ntap btnRating5\naccept\n"
                + "tap 2\ntap btnContiniue");

            // Index 0 is the rejected email, 1 the valid data, 2 the Terms continue, and 3 the
            // second call's continue.
            string[] continued = Screens(t, "tap btnContiniue");
            Assert.Contains("alert \"ERROR\": El correo electrónico ingresado no es válido.", continued[0]);
            // The birth date typed day-first as 20/05/1981 reaches the server month-first as
            // 05/20/1981.
            Logged(mark, @"actualizadatos idcliente=1001 email=juan\.perez@correo\.example \S+ \S+ fechanac=05/20/1981: updated");
            Assert.Contains("== CallingDoctorTermsAndConditionsPage", continued[1]);
            Assert.Contains("== CallingDoctorSelectSpecialtyPage", continued[2]);
            string room = AppHarness.ScreenAfter(t, "wait 4");
            Assert.Contains("[video] video session started", room);
            Assert.Contains("== CallingDoctorRoomPage", room);
            Assert.Contains("[video] video session ended", AppHarness.ScreenAfter(t, "tap btnEndCall"));
            Assert.Contains("¡Gracias por calificar la atención recibida!", AppHarness.ScreenAfter(t, "tap btnRating5"));

            // The call id captured here must match the one in the rating line, which ties the
            // rating to this call.
            string call = Logged(mark, @"LlamandoAlDoctorHub\.confirmCall idllamada=(\d+) idmedico=101 idcliente=1001").Groups[1].Value;
            Logged(mark, @"CallDoctor idmedico=101 idcliente=1001 reason=""dolor de cabeza""");
            Logged(mark, "calificarllamada idllamada=" + call + " calificacion=5: rated call " + call);

            // Terms are asked once per member: the second call goes straight to the specialties.
            Assert.Contains("== CallingDoctorSelectSpecialtyPage", continued[3]);
        }

        [Fact]
        public void DoctorCallDeclinedNoneLeftAbortedAndTimedOutToTheNextDoctor()
        {
            int mark = app.ServerLog.Length;
            // Specialty 3 is declined, 5 has no professional, 4 is aborted by the member, and 2 is
            // left with back, called again and then left to time out.
            string t = app.Run(Doctor + "tap btnContiniue\n" + Terms
                + "select specialtiesListView 3\ntap btnCall\nwait 3\naccept\nback\n"
                + "select specialtiesListView 5\ntap btnCall\naccept\nback\n"
                + "select specialtiesListView 4\ntap btnCall\ntap btnAbortCall\naccept\nback\n"
                + "select specialtiesListView 2\ntap btnCall\nback\ntap btnCall\nwait 16\nwait 4");

            Assert.Contains("El profesional no puede atender su llamada", AppHarness.ScreenAfter(t, "wait 3"));
            Logged(mark, "LlamandoAlDoctorHub.declineCall idmedico=104 idcliente=1001");

            // Index 1 is the second btnCall, the one for specialty 5.
            Assert.Contains("No hay profesionales disponibles en este momento", Screens(t, "tap btnCall")[1]);
            Logged(mark, "altalog idclienteidprograma=1001 .* idespecialidad=5 idtipolog=1: logged");

            Assert.Contains("La llamada fue cancelada.", AppHarness.ScreenAfter(t, "tap btnAbortCall"));
            // The trailing space keeps an id that merely starts with 105 from matching.
            Logged(mark, "LlamandoAlDoctorHub.AbortCall idmedico=105 ");

            // Back while the doctor is rung closes that call's connection, and no timeout of the page
            // left behind rings another doctor: only the second call times out, once.
            Logged(mark, @"CallDoctor idmedico=102 idcliente=1001 [^\n]* conn=(\d+): calling[^\n]*\n[^\n]*signalr/abort conn=\1: ");
            // Exactly one lookup excluding doctor 102 is allowed; a second one would mean the
            // abandoned page's timeout also fired.
            Assert.Single(Regex.Matches(app.ServerLog.Substring(mark), "medicodisponible idespecialidad=2 NOidmedico=102"));
            Assert.Contains("lblCallStatus: El profesional no respondió", AppHarness.ScreenAfter(t, "wait 16"));
            // The timeout closes the silent doctor's connection before the next doctor is looked up.
            Logged(mark, @"signalr/abort conn=(\d+): connection \1 closed\n[^\n]*medicodisponible idespecialidad=2 NOidmedico=102");
            // The screen after the next four seconds shows doctor 103 has answered and the room
            // has opened.
            Assert.Contains("== CallingDoctorRoomPage", AppHarness.ScreenAfter(t, "wait 4"));
            Logged(mark, "medicodisponible idespecialidad=2 NOidmedico=102: doctor 103");
            Logged(mark, "LlamandoAlDoctorHub.confirmCall idllamada=\\d+ idmedico=103 idcliente=1001");
        }

        // Cancelling after the connection to the hub dropped (its server gone) still cancels the
        // call. Runs on a server of its own, which it stops.
        [Fact]
        public void CancellingAfterTheConnectionDroppedStillCancels()
        {
            // A free port and a separate server, so killing it leaves the shared server running
            // for the other tests.
            string url = AppHarness.FreeUrl();
            var server = AppHarness.StartServer(url);
            try
            {
                // The environment pair points this app at the private server instead of the shared
                // one; the session is disposed at the end of the try block, before finally runs.
                using var s = app.Open(null, "GALDERIX_SERVER=" + url);
                // The joined script has no trailing newline, so the split yields no empty step.
                foreach (string step in (Doctor + "tap btnContiniue\n" + Terms + "select specialtiesListView 2").Split('\n'))
                    s.Do(step);
                Assert.Contains("== CallingDoctorStatusPage", s.Do("tap btnCall"));
                // Waiting for exit makes sure the hub connection is already gone when the cancel
                // is tapped.
                server.Kill(true);
                server.WaitForExit();

                string cancelled = s.Do("tap btnAbortCall");
                Assert.DoesNotContain("[crash]", cancelled);
                Assert.Contains("La llamada fue cancelada.", cancelled);
                Assert.Contains("== CallingDoctorReasonForConsultationPage", s.Do("accept"));
            }
            finally
            {
                // Also stops the server when an assertion fails before the kill inside the try
                // block.
                server.Kill(true);
            }
        }

        [Fact]
        public void VetCallWithANewPetAfterAConnectionFailure()
        {
            int mark = app.ServerLog.Length;
            // Identifier 40111222 is idcliente 1002; the phone "123" is refused first, and the new
            // pet is renamed before the calls.
            string t = app.Run("type tbxLastName perez\ntype tbxIdentifier 40111222\ntap btnLogin\ntap 3\n"
                + "type tbxPhoneNumber 123\ntap btnContiniue\naccept\ntype tbxPhoneNumber 1155550002\ntap btnContiniue\n" + Terms
                + "tap btnAddPet\npick pkrType 1\ntype tbxName Toby\ntype tbxBreed Caniche\ndate dpBirthDate 01/02/2020\npick pkrGender 1\ntap btnSaveChanges\n"
                + "tap 4\ntype tbxName Tobías\ntap btnSaveChanges\nselect cvPets 1\n"
                + "select specialtiesListView 4\ntap btnCall\nwait 3\naccept\nback\n"
                + "select specialtiesListView 1\ntap btnCall\nwait 4\ntap btnEndCall\naccept\ntap btnRating4\naccept");

            // Index 0 is the short phone, 1 the valid phone, and 2 the Terms continue, which lands
            // on an empty pet list.
            string[] continued = Screens(t, "tap btnContiniue");
            Assert.Contains("El número de teléfono debe tener al menos 8 dígitos.", continued[0]);
            Logged(mark, "actualizadatos idcliente=1002 email= telefono=1155550002 ");
            Assert.Contains("== CallingVetTermsAndConditionsPage", continued[1]);
            Assert.Contains("list cvPets: 0 rows", continued[2]);
            // The pet id issued by the server is reused to check the rename and that the call
            // carried this pet.
            string pet = Logged(mark, @"insertamascotas nombremasc=Toby raza=Caniche .*idcliente=1002 .*: created pet (\d+)").Groups[1].Value;
            Logged(mark, "actualizamascotas idmascota=" + pet + " nombremasc=Tobías ");
            // The selected pet's new name is shown in upper case on the screen after the specialty
            // is chosen.
            Assert.Contains("TOBÍAS", AppHarness.ScreenAfter(t, "select specialtiesListView 4"));

            Assert.Contains("Ocurrió un error al establecer la videollamada", AppHarness.ScreenAfter(t, "wait 3"));
            Logged(mark, "VeterinarioHub.connectionFailure idmedico=305 idcliente=1002");
            // idtipolog 2 here, against 1 for the doctor flow's no-professional case, records the
            // failed connection.
            Logged(mark, "altalog idclienteidprograma=1002 .* idespecialidad=4 idtipolog=2: logged");

            Assert.Contains("== CallingVetRoomPage", AppHarness.ScreenAfter(t, "wait 4"));
            // The accepts dismiss, in order, the phone alert, the connection error, the
            // end-of-call prompt and the rating thanks, so indices 2 and 3 follow the call.
            string[] accepted = Screens(t, "accept");
            Assert.Contains("== CallingVetRateCallPage", accepted[2]);
            Assert.Contains("== HomePage", accepted[3]);
            Logged(mark, "VeterinarioHub.CallVet idmedico=301 idcliente=1002 .*idmascota=" + pet + " ");
            string call = Logged(mark, @"VeterinarioHub\.confirmCall idllamada=(\d+) idmedico=301 idcliente=1002").Groups[1].Value;
            Logged(mark, "calificarllamada idllamada=" + call + " calificacion=4: rated call " + call);
        }

        [Fact]
        public async Task WellnessServiceDetailCallsAProfessional()
        {
            int mark = app.ServerLog.Length;
            // Identifier 45111222 is idcliente 1003; the wellness call starts from a service's
            // detail page, not from a home entry.
            string t = app.Run("type tbxLastName perez\ntype tbxIdentifier 45111222\ntap btnLogin\ntap 4\nselect servicesListView 1\n"
                + "tap btnCaller\ntype tbxPhoneNumber 1155550003\ntap btnContiniue\n" + Terms
                + "select specialtiesListView 1\ntype tbxReasonForConsultation dieta\ntap btnCall\nwait 4\n"
                + "tap btnEndCall\naccept\ntap btnRating3\naccept");

            Assert.Contains("list servicesListView: 3 rows", AppHarness.ScreenAfter(t, "tap 4"));
            string detail = AppHarness.ScreenAfter(t, "select servicesListView 1");
            Assert.Contains("Consulte por videollamada con un profesional de la nutrición", detail);
            Assert.Contains("button btnCaller: LLAMAR", detail);
            Assert.Contains("== BienestarUserDataPage", AppHarness.ScreenAfter(t, "tap btnCaller"));
            Assert.Contains("== BienestarTermsAndConditionsPage", Screens(t, "tap btnContiniue")[0]);
            // The specialties are listed for program 9.
            Logged(mark, "llamandoaldoctor.example listadoespecialidades idprograma=9");

            Assert.Contains("== BienestarRoomPage", AppHarness.ScreenAfter(t, "wait 4"));
            string call = Logged(mark, @"llamandoaldoctor\.example LlamandoAlDoctorHub\.confirmCall idllamada=(\d+) idmedico=201 idcliente=1003").Groups[1].Value;
            Assert.Contains("¡Gracias por calificar la atención recibida!", AppHarness.ScreenAfter(t, "tap btnRating3"));
            // The trailing space stops a longer call id that begins with this one from matching.
            Logged(mark, "llamandoaldoctor\\.example calificarllamada idllamada=" + call + " calificacion=3: rated call " + call + " ");
            // The wellness call id was issued by the wellness hub, so the doctor backend refuses it.
            await Assert.ThrowsAsync<ServiceProviderException>(() => MelService.RateMedicoEnLineaCall(long.Parse(call), 3));
        }
    }
}
