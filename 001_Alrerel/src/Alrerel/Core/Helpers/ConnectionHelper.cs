/*
 * Reports connectivity through a shared instance and shows an offline alert when there is no
 * connection.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Resources;
using Plugin.Connectivity;

namespace Alrerel.Core.Helpers
{
    public class ConnectionHelper
    {
        public static ConnectionHelper Current { get; } = new ConnectionHelper();

        public bool HasInternetConnection => CrossConnectivity.Current.IsConnected;

        public async Task DisplayAlertIfOffline()
        {
            // Nothing is shown while online; callers still need their own check before going on.
            if (!HasInternetConnection)
                await UserDialogs.Instance.AlertAsync(Strings.you_must_be_connected_to_the_internet, Strings.no_network, Strings.ok);
        }
    }
}
