/*
 * Unit checks of the session, notification, validation and version helpers, called directly and
 * without the UI. Each test first sets the settings it reads to a known value, or stores a login
 * through the local LogIn helper, and then asserts on the helpers. Because the helpers keep their
 * state in the shared settings and session, the attribute below turns off parallel test runs for
 * the whole assembly.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.PushNotifications;
using GaldeRix.Common.SharedTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using AppSettings = GaldeRix.Common.Settings.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldeRix.Tests
{
    /// <summary>
    /// The rules the jobs rest on, run against the app's own helpers and settings.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Stores a login for member id with the dash-separated module list parsed into
        /// AvailableServices; a non-numeric module makes int.Parse throw. A null parentId with
        /// acceptsRelatives 1 is the default member.
        /// </summary>
        static void LogIn(long id, string modules = "1-2-3-4-16-20", short? acceptsRelatives = 1, long? parentId = null)
        {
            var login = new LoginData { idcliente = id, idclientepadre = parentId, aceptafamiliares = acceptsRelatives, idmodulos = modules };
            login.AvailableServices = modules.Split('-').Select(int.Parse).ToList();
            SessionHelper.SaveLoginData(login);
        }

        [Fact]
        public void CanTakeActionLimitsOnlyServicesToThePlan()
        {
            // The plan holds modules 1 and 16 only.
            LogIn(5, "1-16");

            Assert.True(SessionHelper.CanTakeAction(ActionTypes.Services_LlamandoAlDoctor));
            Assert.True(SessionHelper.CanTakeAction(ActionTypes.Services_VeterinarioEnLinea));
            Assert.False(SessionHelper.CanTakeAction(ActionTypes.Services_Odontologia));
            Assert.False(SessionHelper.CanTakeAction(ActionTypes.Services_Bienestar));
            // Notifications are allowed although they are not in the plan, so only service actions
            // are limited.
            Assert.True(SessionHelper.CanTakeAction(ActionTypes.Notifications));
        }

        [Fact]
        public void UserActionsFollowTheFixedOrderWithoutGaps()
        {
            LogIn(5);
            var all = SessionHelper.GetUserActions();
            Assert.Equal(new[] { ActionTypes.Services_LlamandoAlDoctor, ActionTypes.Services_VeterinarioEnLinea, ActionTypes.Services_Bienestar,
                ActionTypes.Services_SoporteTecnologico, ActionTypes.Services_Emergencias, ActionTypes.Services_Odontologia }, all.Select(x => x.ActionType));

            // The modules are given out of order, yet the result below keeps the fixed order, and
            // ListOrder is renumbered 1 to 3 with no gaps left by the services that were dropped.
            LogIn(5, "4-20-2");
            var some = SessionHelper.GetUserActions();
            Assert.Equal(new[] { ActionTypes.Services_Bienestar, ActionTypes.Services_SoporteTecnologico, ActionTypes.Services_Odontologia }, some.Select(x => x.ActionType));
            Assert.Equal(new[] { 1, 2, 3 }, some.Select(x => x.ListOrder));
        }

        [Fact]
        public void TermsReadingsAreKeptPerMemberAndPerService()
        {
            // Both reading lists are cleared first, so a reading saved by another test cannot pass
            // this one.
            AppSettings.LlamandoAlDoctorTermsReadings = string.Empty;
            AppSettings.VeterinarioEnLineaTermsReadings = string.Empty;
            LogIn(7);
            Assert.False(SessionHelper.UserHasReadLlamandoAlDoctorTerms());

            SessionHelper.SaveLlamandoAlDoctorTermsReading();
            // Saving twice still leaves a single entry, as Assert.Single below checks.
            SessionHelper.SaveLlamandoAlDoctorTermsReading();
            Assert.True(SessionHelper.UserHasReadLlamandoAlDoctorTerms());
            Assert.False(SessionHelper.UserHasReadVeterinarioEnLineaTerms());
            Assert.Single(SessionHelper.GetLlamandoAlDoctorTermsReadings());

            LogIn(8);
            // Member 8 has no reading of its own; readings are kept per member.
            Assert.False(SessionHelper.UserHasReadLlamandoAlDoctorTerms());
        }

        [Fact]
        public void OnlyMembersWhoAreNotRelativesMayAssignRelatives()
        {
            // A parent id of 0 counts as not a relative, just as null does.
            LogIn(5, acceptsRelatives: 1, parentId: 0);
            Assert.False(SessionHelper.UserIsRelative());
            Assert.True(SessionHelper.UserCanAssignRelatives());

            LogIn(6, acceptsRelatives: 1, parentId: 5);
            Assert.True(SessionHelper.UserIsRelative());
            Assert.False(SessionHelper.UserCanAssignRelatives());

            // A member who is not a relative still cannot assign relatives when aceptafamiliares
            // is 0.
            LogIn(5, acceptsRelatives: 0);
            Assert.False(SessionHelper.UserCanAssignRelatives());
        }

        [Fact]
        public void BroadcastsReachEveryMemberAndReadMarksAreKeptPerMember()
        {
            AppSettings.Notifications = string.Empty;
            AppSettings.NotificationViews = string.Empty;

            // A null recipient list makes a broadcast that every member receives, while the list
            // with 5 reaches member 5 only.
            string broadcast = PushNotificationRepository.Save("Aviso", "Para todos", null);
            string personal = PushNotificationRepository.Save("Turno", "Solo para 5", new List<long> { 5 });

            // Member 5 gets both notifications and member 6 only the broadcast.
            Assert.Equal(2, PushNotificationRepository.GetPushNotificationsByUser(5).Count);
            Assert.Equal(broadcast, PushNotificationRepository.GetPushNotificationsByUser(6).Single().Id);
            Assert.True(PushNotificationHelper.UserHasUnreadNotifications(6));

            PushNotificationRepository.SaveNotificationView(6, broadcast);
            // A repeated view by the same member is stored once.
            PushNotificationRepository.SaveNotificationView(6, broadcast);
            Assert.Single(PushNotificationRepository.GetPushNotificationViews());
            Assert.False(PushNotificationHelper.UserHasUnreadNotifications(6));
            Assert.True(PushNotificationHelper.UserHasReadNotification(6, broadcast));
            // Member 6's view does not mark the broadcast read for member 5.
            Assert.False(PushNotificationHelper.UserHasReadNotification(5, broadcast));
            Assert.True(PushNotificationHelper.UserHasUnreadNotifications(5));

            PushNotificationRepository.Remove(broadcast);
            Assert.Null(PushNotificationRepository.GetById(broadcast));
            // Removing a notification also removes the views stored for it.
            Assert.Empty(PushNotificationRepository.GetPushNotificationViews());
            Assert.Equal(personal, PushNotificationRepository.GetPushNotificationsByUser(5).Single().Id);
            // Member id 0 is rejected with ArgumentOutOfRangeException instead of returning false.
            Assert.Throws<ArgumentOutOfRangeException>(() => PushNotificationHelper.UserHasUnreadNotifications(0));
        }

        [Fact]
        public void ValidationRejectsMalformedContactData()
        {
            Assert.True(ValidationHelper.IsValidEmail("ana@example.com"));
            // A display-name form around a valid address is rejected, as is a bare name without a
            // domain.
            Assert.False(ValidationHelper.IsValidEmail("Ana <ana@example.com>"));
            Assert.False(ValidationHelper.IsValidEmail("ana"));

            Assert.True(ValidationHelper.IsValidIdentifier("20111222"));
            Assert.False(ValidationHelper.IsValidIdentifier("2011122"));
            Assert.False(ValidationHelper.IsValidIdentifier("2011122A"));
            // Seven digits, a letter, and eleven digits are all rejected.
            Assert.False(ValidationHelper.IsValidIdentifier("99999999999"));

            Assert.True(ValidationHelper.IsValidPhoneNumber("11 5555-0"));
            Assert.False(ValidationHelper.IsValidPhoneNumber("1155550"));
        }

        [Fact]
        public void NewVersionsAreCheckedAtMostOncePer240Minutes()
        {
            AppSettings.LastNewVersionCheckTimestamp = string.Empty;
            // With no stored timestamp, the first call checks and stores the time, so an immediate
            // second call does not check.
            Assert.True(AppVersionHelper.CheckForNewVersions());
            Assert.False(AppVersionHelper.CheckForNewVersions());

            // 240.9 minutes ago is still inside the window and 242 minutes is past it, so the
            // cutoff lies between those two values.
            AppSettings.LastNewVersionCheckTimestamp = JsonConvert.SerializeObject(DateTime.UtcNow.AddMinutes(-240.9));
            Assert.False(AppVersionHelper.CheckForNewVersions());

            AppSettings.LastNewVersionCheckTimestamp = JsonConvert.SerializeObject(DateTime.UtcNow.AddMinutes(-242));
            Assert.True(AppVersionHelper.CheckForNewVersions());
            Assert.False(AppVersionHelper.CheckForNewVersions());

            AppSettings.LastNewVersionCheckTimestamp = "not a date";
            // A timestamp that cannot be parsed gives false, not an exception.
            Assert.False(AppVersionHelper.CheckForNewVersions());
        }
    }
}
