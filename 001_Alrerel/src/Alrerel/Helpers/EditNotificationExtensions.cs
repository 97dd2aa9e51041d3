/*
 * Checks that trimmed text has at least three characters.
 */
namespace Alrerel.Helpers
{
    public static class EditNotificationExtensions
    {
        public static bool HasValidMinLength(this string value)
        {
            return value.Trim().Length >= 3;
        }
    }
}
