/*
 * Adds HasValue, which returns false for null, empty and whitespace-only strings.
 */
namespace Alrerel
{
    public static class StringExtensions
    {
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
