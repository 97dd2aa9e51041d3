using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    internal static class ResourceLookup
    {
        public static T Get<T>(string key, T fallback)
        {
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is T found ? found : fallback;
        }
    }
}
