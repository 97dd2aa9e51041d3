/*
 * Android helpers behind IDeviceService: app version text, app-private file paths, the system
 * settings screens, dialling and a native alert. Activities are started from the given context
 * with NewTask, which Android requires when that context is not an activity.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Android.Content;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Messaging.Abstractions;
using Xamarin.Forms;
using AndroidSettings = Android.Provider.Settings;
using Uri = Android.Net.Uri;

namespace Alrerel.Droid.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly Context _context;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IMessaging _messaging;
        private readonly IUserDialogs _userDialogs;

        public DeviceService(Context context, IDeviceInfo deviceInfo, IMessaging messaging, IUserDialogs userDialogs)
        {
            _context = context;
            _deviceInfo = deviceInfo;
            _messaging = messaging;
            _userDialogs = userDialogs;
        }

        public string GetVersion()
        {
            // For example, version 1.2.0 build 45 gives "1.2.0 (45)".
            return $"{_deviceInfo.AppVersion} ({_deviceInfo.AppBuild})";
        }

        // A file of the app's own: a bare name goes into the app's private data folder.
        public string GetSystemFilePath(string fileName)
        {
            // An absolute path is returned unchanged, while "a.db" becomes the
            // LocalApplicationData folder plus a.db; that folder is created if it is missing.
            return Path.IsPathRooted(fileName) ? fileName : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), fileName);
        }

        public void OpenSettings()
        {
            // The package:<package name> data opens this app's own details page, where its
            // permissions can be changed.
            _context.StartActivity(new Intent(AndroidSettings.ActionApplicationDetailsSettings, Uri.FromParts("package", _context.PackageName, null))
                .AddFlags(ActivityFlags.NewTask));
        }

        public void OpenLocationSetting()
        {
            _context.StartActivity(new Intent(AndroidSettings.ActionLocationSourceSettings).AddFlags(ActivityFlags.NewTask));
        }

        public void MakePhoneCall(string number)
        {
            // Without a dialer that can call, the request is silently dropped.
            if (_messaging.PhoneDialer.CanMakePhoneCall)
                _messaging.PhoneDialer.MakePhoneCall(number);
        }

        /// <summary>
        /// Async void, so callers can't await it and get no exception from the dialog. onClick runs
        /// on the main thread only after the alert is dismissed.
        /// </summary>
        public async void ShowNativeAlert(string title, string message, string button, Action onClick)
        {
            await _userDialogs.AlertAsync(message, title, button);
            if (onClick != null)
                Device.BeginInvokeOnMainThread(onClick);
        }
    }
}
