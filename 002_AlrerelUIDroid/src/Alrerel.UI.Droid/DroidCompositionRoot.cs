/*
 * Overrides each CompositionRoot factory with an Android implementation. The Android Context is
 * passed where a service needs it, and the plugin singletons are passed elsewhere. The base
 * class's settings, apiService, userSettings and tracker fields are read through .Value. Most
 * dependent services get lambdas over these fields, so each value is taken when the service asks
 * for it rather than at creation.
 */
using System.Net.Http;
using Acr.UserDialogs;
using Alrerel.AudioRecorder;
using Alrerel.Droid.Services;
using Alrerel.Interfaces;
using Android.Content;
using Plugin.DeviceInfo;
using Plugin.Media;
using Plugin.Messaging;
using Plugin.Permissions;

namespace Alrerel.Droid
{
    // Builds the app's services with the Android implementation of each platform service.
    public class DroidCompositionRoot : CompositionRoot
    {
        private readonly Context _context;

        public DroidCompositionRoot(Context context)
        {
            _context = context;
        }

        protected override IPushService CreatePushService()
        {
            // Only settings is read now. The API, user-settings and tracker values are wrapped in
            // lambdas, so each .Value is taken on demand.
            return new PushService(_context, settings.Value, () => apiService.Value, () => userSettings.Value, () => tracker.Value);
        }

        protected override ICameraService CreateCameraService()
        {
            return new CameraService(CrossMedia.Current, CrossPermissions.Current);
        }

        protected override ITracker CreateTracker()
        {
            return new Tracker(UserDialogs.Instance);
        }

        protected override IOpenBrowser CreateOpenBrowser()
        {
            return new OpenBrowser();
        }

        protected override IDeviceService CreateDeviceService()
        {
            return new DeviceService(_context, CrossDeviceInfo.Current, CrossMessaging.Current, UserDialogs.Instance);
        }

        protected override ILocationService CreateLocationService()
        {
            return new LocationService(CrossPermissions.Current);
        }

        protected override IPlacesService CreatePlacesService()
        {
            return new PlacesService(() => apiService.Value);
        }

        protected override ILocalize CreateLocalize()
        {
            return new Localize();
        }

        protected override IAudioPlayer CreateAudioPlayer()
        {
            return new AudioPlayer();
        }

        protected override HttpClientHandler CreateHttpHandler()
        {
            return new HttpClientHandler();
        }

        /// <summary>
        /// Each call builds a new stream at the requested sample rate.
        /// </summary>
        protected override IAudioStream CreateAudioStream(int sampleRate)
        {
            return new AudioStream(sampleRate);
        }

        protected override IJailbreakDetectorService CreateJailbreakDetectorService()
        {
            return new JailbreakDetectorService();
        }

        protected override ISyncManager CreateSyncManager()
        {
            // Unlike the lambda-based services, the tracker's Value is read right away when the
            // sync manager is created.
            return new SyncManager(tracker.Value);
        }
    }
}
