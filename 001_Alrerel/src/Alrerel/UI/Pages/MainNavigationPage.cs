/*
 * Navigation page with white bar text whose bar colour is the app resource DarkBackgroundColor
 * when darkNav is set, otherwise PrimaryColor.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Pages
{
    public class MainNavigationPage : NavigationPage
    {
        public MainNavigationPage(Page page, bool darkNav = false)
            : base(page)
        {
            BarBackgroundColor = darkNav
                ? (Xamarin.Forms.Color)Application.Current.Resources["DarkBackgroundColor"]
                : (Xamarin.Forms.Color)Application.Current.Resources["PrimaryColor"];
            BarTextColor = Color.White;
        }
    }
}
