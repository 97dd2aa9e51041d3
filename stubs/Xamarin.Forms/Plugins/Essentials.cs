// Stand-in of Xamarin.Essentials (Launcher): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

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
