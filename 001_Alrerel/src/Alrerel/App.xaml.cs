/*
 * Sets up the application object, picks the first page at launch and forwards resume and push
 * events. OnStart reads stored settings to choose onboarding, login or main, and may rebuild the
 * signed-in identity. OnResume walks down to the page the user actually sees so that page can
 * react. Services come from the Splat locator and must be registered before OnStart runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alrerel.Core;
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
            // Stores the instance before loading XAML so static callers can reach the app during
            // startup.
            Instance = this;
            InitializeComponent();
        }

        public static App Instance { get; private set; }

        public string AppId => "com.alrerel.mobile";

        public UserAgent RuntimeUserAgent => Device.RuntimePlatform == Device.iOS ? UserAgent.iOS : UserAgent.Android;

        public bool IsAppLaunched { get; set; }

        public string NotificationId { get; set; }

        // First start shows the onboarding; after it the login page, or the main page while an account stays signed in.
        protected override async void OnStart()
        {
            base.OnStart();
            IsAppLaunched = true;
            var userSettings = Locator.Current.GetService<IUserSettings>();
            // Example: onboarding seen, a stored profile and a matching account gives "main";
            // onboarding not seen gives "start" and skips the account check.
            var route = !userSettings.OnboardingViewed ? "start" : RestoreSignIn(userSettings) ? "main" : "login";
            // resetRoot makes the chosen page the new root, so no back step leads to a splash or
            // earlier page.
            await Locator.Current.GetService<INavigationService>().Navigate(route, resetRoot: true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Starts from the top modal page when one is open, because that page covers everything
            // beneath it.
            Page page = MainPage?.Navigation.ModalStack.LastOrDefault() ?? MainPage;
            // Unwraps flyout details and navigation stacks until a plain page is reached; a null
            // Detail or CurrentPage ends the loop and nothing is notified.
            while (page is FlyoutPage || page is NavigationPage)
                page = page is FlyoutPage flyoutPage ? flyoutPage.Detail : ((NavigationPage)page).CurrentPage;
            (page as IAppResumed)?.OnResumed();
        }

        private static bool RestoreSignIn(IUserSettings userSettings)
        {
            // An account counts as signed in only when its profile Id matches the stored profile;
            // a missing profile or no match sends the user to login.
            var profile = userSettings.GetProfile();
            var account = userSettings.Accounts?.FirstOrDefault(a => a.Profile?.Id == profile?.Id);
            if (profile == null || account == null)
                return false;
            // The account takes the stored profile object, so later profile reads and the identity
            // share that same instance.
            account.Profile = profile;
            // A null tracker means no sign-in event is recorded for a restored session.
            IdentityContext.Instance.Set(account, userSettings, null);
            return true;
        }

        public INavigation GetNavigation()
        {
            // Inside a flyout layout, pushes must go to the detail page's stack; otherwise the
            // main page's own navigation is used.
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
