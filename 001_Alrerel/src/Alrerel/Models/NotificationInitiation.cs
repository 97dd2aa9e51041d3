/*
 * Carries what starting a notification needs: its id or object, placeholder values, extra
 * recipients and a send-to-me flag.
 */
namespace Alrerel.Models
{
    public class NotificationInitiation
    {
        public string NotificationId { get; set; }

        public Notification Notification { get; set; }

        public bool SendToMe { get; set; }

        public NotificationPlaceHolderValue[] PlaceHolderValues { get; set; }

        public string[] AdditionalRecipients { get; set; }
    }
}
