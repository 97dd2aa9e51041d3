/*
 * Opens a URL through Xamarin.Essentials' Launcher and returns the launcher's own task.
 */
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Xamarin.Essentials;

namespace Alrerel.Droid.Services
{
    public class OpenBrowser : IOpenBrowser
    {
        public Task Open(string url)
        {
            return Launcher.OpenAsync(url);
        }
    }
}
