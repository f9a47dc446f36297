/*
 * Stores push notifications and per-user read markers as two JSON lists in Settings. Every
 * repository call reads and deserializes a whole list; writes change it in memory and reserialize
 * the entire list back, so nothing is cached between calls. A notification whose UserIds is null
 * or empty is shown to every user. A PushNotificationView records that one user read one
 * notification, and Remove deletes a notification together with all of its markers.
 */
using Newtonsoft.Json;
using GaldeRix.Common.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRix.Common.PushNotifications
{
    /// <summary>
    /// The JsonProperty names are the keys in the stored JSON, so renaming them stops previously
    /// saved notifications from mapping onto these properties.
    /// </summary>
    [Serializable]
    public class PushNotification
    {
        [JsonProperty("a")]
        public string Id { get; set; }

        [JsonProperty("b")]
        public List<long> UserIds { get; set; }

        [JsonProperty("c")]
        public string Title { get; set; }

        [JsonProperty("d")]
        public string Text { get; set; }

        [JsonProperty("e")]
        public DateTime Timestamp { get; set; }
    }

    public class PushNotificationRepository
    {
        /// <summary>
        /// Returns null when nothing is stored; malformed JSON surfaces as the deserializer's
        /// exception.
        /// </summary>
        public static List<PushNotification> GetPushNotifications()
        {
            try
            {
                string jsonString = Settings.Settings.Notifications;

                if (string.IsNullOrWhiteSpace(jsonString))
                    return null;

                return JsonConvert.DeserializeObject<List<PushNotification>>(jsonString);
            }
            catch
            {
                throw;
            }
        }

        public static List<PushNotificationView> GetPushNotificationViews()
        {
            try
            {
                string jsonString = Settings.Settings.NotificationViews;

                if (string.IsNullOrWhiteSpace(jsonString))
                    return null;

                return JsonConvert.DeserializeObject<List<PushNotificationView>>(jsonString);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Keeps notifications addressed to every user (null or empty UserIds) plus those listing
        /// this id. For example, UserIds [3, 7] is returned for user 7 but not for user 5.
        /// </summary>
        public static List<PushNotification> GetPushNotificationsByUser(long userId)
        {
            if (userId <= 0)
                throw new ArgumentOutOfRangeException();

            try
            {
                List<PushNotification> notifications = GetPushNotifications();

                if (notifications == null)
                    return null;

                List<PushNotification> userNotificatons = notifications.Where(x => x.UserIds == null || x.UserIds.Count == 0 || x.UserIds.Any(y => y == userId)).ToList();

                return userNotificatons;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns only this user's read markers, or null when no markers are stored at all;
        /// callers treat that null differently from an empty list.
        /// </summary>
        public static List<PushNotificationView> GetPushNotificationViewsByUser(long userId)
        {
            if (userId <= 0)
                throw new ArgumentOutOfRangeException();

            try
            {
                List<PushNotificationView> notificationViews = GetPushNotificationViews();

                if (notificationViews == null)
                    return null;

                List<PushNotificationView> userNotificatonViews = notificationViews.Where(x => x.UserId == userId).ToList();

                return userNotificatonViews;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Appends a notification with a new GUID id and a local-time timestamp and returns that
        /// id. A blank title or text throws ArgumentNullException, while userIds may be null to
        /// address everyone.
        /// </summary>
        public static string Save(string title, string text, List<long> userIds)
        {
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(text))
                throw new ArgumentNullException();

            try
            {
                List<PushNotification> notifications = GetPushNotifications();

                if (notifications == null)
                    notifications = new List<PushNotification>();

                string notificationId = Guid.NewGuid().ToString();

                PushNotification notification = new PushNotification
                {
                    Id = notificationId,
                    UserIds = userIds,
                    Title = title,
                    Text = text,
                    Timestamp = DateTime.Now
                };

                notifications.Add(notification);

                Settings.Settings.Notifications = JsonConvert.SerializeObject(notifications);

                return notificationId;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A non-positive user id also throws ArgumentNullException.
        /// </summary>
        public static void SaveNotificationView(long userId, string notificationId)
        {
            if (userId <= 0 || string.IsNullOrWhiteSpace(notificationId))
                throw new ArgumentNullException();

            try
            {
                List<PushNotificationView> notificationViews = GetPushNotificationViews();

                if (notificationViews == null)
                    notificationViews = new List<PushNotificationView>();

                // Skipping an existing user and id pair keeps at most one marker per pair, so
                // repeated calls are harmless; the list is rewritten either way.
                bool read = notificationViews.Any(x => x.UserId == userId && x.NotificationId.Equals(notificationId));

                if (!read)
                {
                    PushNotificationView notificationView = new PushNotificationView
                    {
                        UserId = userId,
                        NotificationId = notificationId
                    };

                    notificationViews.Add(notificationView);
                }
                
                Settings.Settings.NotificationViews = JsonConvert.SerializeObject(notificationViews);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the first notification whose id matches by ordinal string comparison, or null
        /// when none is stored or none matches.
        /// </summary>
        public static PushNotification GetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException();

            try
            {
                List<PushNotification> notifications = GetPushNotifications();

                if (notifications == null)
                    return null;

                PushNotification notification = notifications.Where(x => x.Id.Equals(id)).FirstOrDefault();

                return notification;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each list is rewritten only if it exists, and the notification list only when a match
        /// was found.
        /// </summary>
        public static void Remove(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException();

            try
            {
                List<PushNotification> notifications = GetPushNotifications();
                if (notifications != null)
                {
                    PushNotification notification = notifications.Where(x => x.Id.Equals(id)).FirstOrDefault();

                    if (notification != null)
                    {
                        notifications.Remove(notification);

                        Settings.Settings.Notifications = JsonConvert.SerializeObject(notifications);
                    }
                }

                List<PushNotificationView> notificationViews = GetPushNotificationViews();
                if (notificationViews != null)
                {
                    // Copying the matches to a separate list lets the loop remove them from
                    // notificationViews without changing the collection being enumerated, which
                    // would throw.
                    List<PushNotificationView> notificationViewList = notificationViews.Where(x => x.NotificationId.Equals(id)).ToList();

                    if (notificationViewList != null)
                    {
                        foreach (PushNotificationView notificationView in notificationViewList)
                        {
                            notificationViews.Remove(notificationView);
                        }

                        // The marker list is rewritten whenever it exists, even when no marker
                        // matched.
                        Settings.Settings.NotificationViews = JsonConvert.SerializeObject(notificationViews);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// One read marker linking a user id to a notification id, stored under short JSON keys in the
    /// same way as PushNotification.
    /// </summary>
    [Serializable]
    public class PushNotificationView
    {
        [JsonProperty("a")]
        public long UserId { get; set; }

        [JsonProperty("b")]
        public string NotificationId { get; set; }
    }
}
