/*
 * Pairs a local media path with its type, which has Picture as its only member.
 */
namespace Alrerel.Models
{
    public class SyncMediaItem
    {
        public MediaType MediaType { get; set; }
        public string Path { get; set; }
    }

    public enum MediaType
    {
        Picture
    }
}
