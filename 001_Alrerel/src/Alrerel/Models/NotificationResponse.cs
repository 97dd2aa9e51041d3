/*
 * Carries one recipient's answer to a notification: ids, device address, response code, location,
 * client and organization context, and chosen responses.
 */
namespace Alrerel.Models
{
    using Newtonsoft.Json;

    public class NotificationResponse
    {
        public string NotificationId { get; set; }

        public string RecipientId { get; set; }

        public string DeviceAddress { get; set; }

        public int Response { get; set; }

        public UserAgent UserAgent { get; set; }

        public OrganizationContext Context { get; set; }

        public double? Lat { get; set; }

        public double? Lng { get; set; }

        public NotificationChosenResponse[] ChosenResponses { get; set; }
    }

    public class NotificationChosenResponse
    {
        public int? Response { get; set; }

        public string FreeForm { get; set; }

        /// <summary>
        /// JsonIgnore keeps Text out of Newtonsoft serialization, so it is never written or read as
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public string Text { get; set; }
    }
}
