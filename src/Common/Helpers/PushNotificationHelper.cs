/*
 * Answers read-state questions about push notifications for one user. It compares the
 * notifications addressed to that user with the read markers stored for them, and fetches both
 * through PushNotificationRepository.
 */
using GaldeRix.Common.PushNotifications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRix.Common.Helpers
{
    public class PushNotificationHelper
    {
        /// <summary>
        /// Returns true when at least one notification visible to the user has no matching read
        /// marker; a non-positive id throws before any lookup.
        /// </summary>
        public static bool UserHasUnreadNotifications(long userId)
        {
            if (userId <= 0)
                throw new ArgumentOutOfRangeException();

            try
            {
                List<PushNotification> notifications = PushNotificationRepository.GetPushNotificationsByUser(userId);

                if (notifications == null)
                    return false;

                List<PushNotificationView> notificationViews = PushNotificationRepository.GetPushNotificationViewsByUser(userId);

                // With no markers stored at all, any notification counts as unread; an empty
                // notification list still falls through to false.
                if (notificationViews == null && notifications.Count > 0)
                    return true;

                if (notificationViews != null)
                {
                    foreach (PushNotification notification in notifications)
                    {
                        if (!notificationViews.Any(x => x.NotificationId.Equals(notification.Id)))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports whether a marker exists for this user and notification id; the repository call
        /// throws for a non-positive user id.
        /// </summary>
        public static bool UserHasReadNotification(long userId, string notificationId)
        {
            try
            {
                List<PushNotificationView> notificationViews = PushNotificationRepository.GetPushNotificationViewsByUser(userId);

                if (notificationViews != null)
                {
                    bool read = notificationViews.Any(x => x.UserId == userId && x.NotificationId.Equals(notificationId));

                    return read;
                }

                return false;
            }
            catch
            {
                throw;
            }
        }
    }
}
