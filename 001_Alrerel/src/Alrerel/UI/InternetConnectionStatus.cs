/*
 * A stack with a red no-network banner on top and a ContentPresenter below that fills the rest of
 * the space. The banner starts visible if the device is offline at construction, and it then
 * follows connectivity changes.
 */
using Alrerel.Resources;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Alrerel.UI
{
    public class InternetConnectionStatus : StackLayout
    {
        public InternetConnectionStatus()
        {
            Spacing = 0;
            var banner = new Label
            {
                Text = Strings.no_network,
                BackgroundColor = Color.Red,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = !CrossConnectivity.Current.IsConnected
            };
            // Connectivity events may arrive off the UI thread, so the visibility change is sent
            // to the main thread.
            CrossConnectivity.Current.ConnectivityChanged += (sender, e) => Device.BeginInvokeOnMainThread(() => banner.IsVisible = !e.IsConnected);
            Children.Add(banner);
            Children.Add(new ContentPresenter { VerticalOptions = LayoutOptions.FillAndExpand });
        }
    }
}
