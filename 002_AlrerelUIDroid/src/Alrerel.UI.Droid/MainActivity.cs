/*
 * Starts the app on Android. One portrait activity sets up Xamarin.Forms and Maps and puts the
 * platform services into Splat's locator. It then builds the composition root, stores the push
 * token through the push service and loads the app the root resolves. The back button reaches the
 * topmost Rg popup before the activity.
 */
using System.Linq;
using Acr.Settings;
using Alrerel.Droid.Services;
using Alrerel.Interfaces;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Alrerel.Droid
{
    /// <summary>
    /// Listing screen size and orientation here means Android does not recreate the activity on
    /// those changes, so the loaded Forms app stays as it is.
    /// </summary>
    [Activity(Label = "Alrerel", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        private DroidCompositionRoot _compositionRoot;

        public CompositionRoot CompositionRoot => _compositionRoot;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            // Runs before the composition root is made, so the settings, account store, renderer
            // resolver and keyboard helper are already in the locator when it is built.
            RegisterPlatformServices();

            _compositionRoot = new DroidCompositionRoot(this);
            // Only stores the current token at start-up; registering it with the server is
            // RegisterAsync's job.
            _compositionRoot.ResolvePushService().RegisterForPush();
            LoadApplication(_compositionRoot.ResolveApp());
        }

        public override void OnBackPressed()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                // A popup that handles back itself (returns true) stays open; otherwise it is
                // closed without awaiting the removal. Either way the activity's own back handling
                // is skipped while a popup is showing.
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup);
                }
                return;
            }
            base.OnBackPressed();
        }

        private void RegisterPlatformServices()
        {
            Locator.CurrentMutable.RegisterConstant(CrossSettings.Current, typeof(ISettings));
            // Shares the same settings instance that is registered as ISettings just above.
            Locator.CurrentMutable.RegisterConstant(new AccountStore(CrossSettings.Current), typeof(IAccountStore));
            Locator.CurrentMutable.RegisterConstant(new RendererResolver(), typeof(IRendererResolver));
            Locator.CurrentMutable.RegisterConstant(new KeyboardHelper(this), typeof(IKeyboardHelper));
            DependencyService.Register<IStatusBarStyleService, StatusBarStyleService>();
        }
    }
}
