/*
 * Every TrackException overload ends in the one that takes properties, which reports to App Center
 * Crashes and logs at error level. Events go to Analytics and are logged at info level. Properties
 * are logged as Key=Value pairs joined by commas. FetchLogcatEntries reads the device log back by
 * running logcat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Android.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Alrerel.Droid.Services
{
    // Events and errors go to App Center and to the device log (logcat).
    public class Tracker : ITracker
    {
        private const string Tag = "Alrerel";
        private readonly IUserDialogs _userDialogs;

        public Tracker(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
        }

        public void TrackEvent(string name, Dictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
            // For example, "Upload finished" with Url=u and Status=200 logs "Upload finished
            // Url=u, Status=200"; with no properties only the name is logged.
            Log.Info(Tag, properties == null || properties.Count == 0 ? name : $"{name} {Describe(properties)}");
        }

        public void TrackException(Exception exception)
        {
            // The cast picks the dictionary overload, since a bare null would be ambiguous between
            // string and dictionary.
            TrackException(exception, (Dictionary<string, string>)null);
        }

        public void TrackException(Exception exception, string message)
        {
            TrackException(exception, new Dictionary<string, string> { { "Message", message } });
        }

        public void TrackException(Exception exception, Dictionary<string, string> properties)
        {
            Crashes.TrackError(exception, properties);
            // Any properties come first, then the exception's ToString, which includes its type,
            // message and stack trace.
            Log.Error(Tag, (properties == null || properties.Count == 0 ? "" : Describe(properties) + " ") + exception);
        }

        public void TrackDevModeException(Exception exception, string message, bool isDevModeActive)
        {
            TrackException(exception, message);
            // The toast only appears in dev mode; the error is tracked either way.
            if (isDevModeActive)
                _userDialogs.Toast($"{message}: {exception.Message}");
        }

        public string FetchLogcatEntries()
        {
            // "-d" prints the current buffer and exits, and "-v time" puts the date and time on
            // each line; the whole output comes back as one string.
            using (var process = Java.Lang.Runtime.GetRuntime().Exec("logcat -d -v time"))
            using (var reader = new StreamReader(process.InputStream))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Describe(Dictionary<string, string> properties)
        {
            return string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
        }
    }
}
