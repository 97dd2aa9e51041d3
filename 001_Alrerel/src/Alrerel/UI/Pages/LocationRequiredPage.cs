/*
 * Builds a white view telling the user that location is disabled. It centres two labels and a
 * button that opens the device's location settings. All of its text comes from the localized
 * Strings resources.
 */
using Alrerel.Interfaces;
using Alrerel.Resources;
using Splat;
using Xamarin.Forms;

namespace Alrerel.UI.Pages
{
    public class LocationRequiredPage : ContentView
    {
        public LocationRequiredPage()
        {
            var settingsButton = new Button { Text = Strings.Go_to_settings };
            // The device service is looked up in the Splat locator at click time, and the ?. makes
            // the click do nothing when the locator returns null.
            settingsButton.Clicked += (sender, e) => Locator.Current.GetService<IDeviceService>()?.OpenLocationSetting();
            BackgroundColor = Color.White;
            Content = new StackLayout
            {
                Padding = new Thickness(30),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = Strings.location_disabed, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center },
                    new Label { Text = Strings.location_disabed_tap_settings, HorizontalTextAlignment = TextAlignment.Center },
                    settingsButton
                }
            };
        }
    }
}
