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
    }

    public enum UserAgent
    {
        iOS,
        Android
    }
}
