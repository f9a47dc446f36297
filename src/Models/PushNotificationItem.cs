/*
 * Notification entry with a string id, title, text and a flag for whether the user has read it.
 */
namespace GaldeRix.Models
{
    public class PushNotificationItem
    {
        public string Id { get; set; }
		
        public string Title { get; set; }
		
        public string Text { get; set; }
		
        public bool WasReadByUser { get; set; }
    }
}
