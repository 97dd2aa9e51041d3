/*
 * Pairs a recipient-side notification with a device token in one request.
 */
namespace Alrerel.Models
{
    public class NotificationDetailsRequest
    {
        public LiteRecipientNotification Notification { get; set; }

        public string DeviceToken { get; set; }
    }
}
