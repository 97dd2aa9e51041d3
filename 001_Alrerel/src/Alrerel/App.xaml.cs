using System.Collections.Generic;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;
using Splat;
using Xamarin.Forms;

namespace Alrerel
{
    public partial class App : Application
    {
        public App()
        {
            Instance = this;
            InitializeComponent();
        }

        public static App Instance { get; private set; }

        public string AppId => "com.alrerel.mobile";

        public UserAgent RuntimeUserAgent => Device.RuntimePlatform == Device.iOS ? UserAgent.iOS : UserAgent.Android;

        public bool IsAppLaunched { get; set; }

        public string NotificationId { get; set; }

        public INavigation GetNavigation()
        {
            return (MainPage as FlyoutPage)?.Detail?.Navigation ?? MainPage?.Navigation;
        }

        public async Task HandlePush(PushNotification notification)
        {
            await Locator.Current.GetService<INavigationService>().Navigate("recipientnotification", new Dictionary<string, object>
            {
                { "id", notification.NotificationId }
            });
        }
    }
}
