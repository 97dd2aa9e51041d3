/*
 * Push data: a notification id carried by a push, a token registration with device type, app id
 * and environment, and the two platform names.
 */
namespace Alrerel.Models
{
    public class PushNotification
    {
        public string NotificationId { get; set; }
    }

    public class PushRegistration
    {
    }

    public class TokenRegistration
    {
        public string Token { get; set; }
        public string DeviceType { get; set; }
        public string AppId { get; set; }
        public string Environment { get; set; }
    }

    public enum UserAgent
    {
        iOS,
        Android
    }
}
