// Stand-in of Xamarin.Essentials (Launcher): only the members Alrerel calls.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials;

public static class Launcher
{
    // Raised for every URI the app asks the phone to open (tel:, mailto:, https:...); the phone stand-in shows it.
    public static event EventHandler<Uri> UriOpened;

    public static Task OpenAsync(Uri uri)
    {
        if (uri == null)
        {
            throw new ArgumentNullException(nameof(uri));
        }
        UriOpened?.Invoke(null, uri);
        return Task.CompletedTask;
    }

    public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
}
