/*
 * Holds the single root node from which the whole notification graph is reached.
 */
namespace Alrerel.Models
{
    public class NotificationGraph
    {
        public NotificationGraphNode Root { get; set; }
    }
}
