/*
 * Name and value pair that fills one placeholder when a notification starts.
 */
namespace Alrerel.Models
{
    public class NotificationPlaceHolderValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
