// Stand-in of Mono.Android's system services (Intent and Settings actions, Log and the logcat process, Locale,
// NotificationManagerCompat) and of Xamarin.Firebase.Iid (the push token): the phone stand-in (stubs/Device) drives them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// Gives the action, plus the data if any. Android's Intent prints "Intent { act=… dat=… }"
        /// instead.
        /// </summary>
        public override string ToString() => Data == null ? Action : Action + " " + Data;

        public const string ActionView = "android.intent.action.VIEW";
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        /// <summary>
        /// Joins the parts as given. Android's fromParts encodes the scheme-specific part and
        /// fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Util
{
    // The phone's log buffer, which `logcat` prints.
    public static class Log
    {
        private static readonly List<string> _entries = new List<string>();

        // Stand-in: each line as it is written (the phone prints the errors).
        public static event EventHandler<string> Written;

        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        internal static string Dump()
        {
            lock (_entries)
            {
                return string.Join("\n", _entries) + (_entries.Count == 0 ? "" : "\n");
            }
        }

        internal static void Clear()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        private static int Write(char priority, string tag, string msg)
        {
            // The line has no process id, which logcat's time format shows after the tag.
            var line = $"{DateTime.Now.ToString("MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {priority}/{tag}: {msg}";
            lock (_entries)
            {
                _entries.Add(line);
            }
            Written?.Invoke(null, line);
            return line.Length;
        }
    }
}

namespace Java.Lang
{
    // Runs the one command the phone has: logcat (-d prints the log buffer, -c clears it).
    public class Runtime : Object
    {
        private static readonly Runtime _runtime = new Runtime();

        public static Runtime GetRuntime() => _runtime;

        public Process Exec(string command)
        {
            var words = (command ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Any command but logcat throws here, while Android's Runtime.exec runs any program.
            if (words.Length == 0 || words[0] != "logcat")
            {
                throw new Java.IO.IOException($"Cannot run program \"{words.FirstOrDefault()}\": error=2, No such file or directory");
            }
            if (words.Contains("-c"))
            {
                Android.Util.Log.Clear();
                return new Process("");
            }
            return new Process(Android.Util.Log.Dump());
        }
    }

    public class Process : Object
    {
        internal Process(string output)
        {
            InputStream = new MemoryStream(Encoding.UTF8.GetBytes(output));
        }

        public Stream InputStream { get; }

        /// <summary>
        /// Returns 0 at once, since the output already exists when the process is made.
        /// </summary>
        public int WaitFor() => 0;
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message)
            : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            // Null becomes "" and case is kept as given. Java's Locale throws on null, lowercases
            // the language and uppercases the country.
            Language = language ?? "";
            Country = country ?? "";
        }

        // The phone's language and region (settable as Locale.setDefault).
        public static Locale Default { get; set; } = new Locale("en", "US");

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}

namespace AndroidX.Core.App
{
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        // Stand-in: the phone's "Show notifications" switch for the app.
        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// The context is ignored, and the answer is one static switch for every app, rather than
        /// the system setting for that package.
        /// </summary>
        public static NotificationManagerCompat From(Android.Content.Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => Enabled;
    }
}

namespace Firebase.Iid
{
    // The push token Firebase gives this install; DeleteInstanceId makes the next read issue a new one.
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        private string _token;

        public static FirebaseInstanceId Instance { get; set; } = new FirebaseInstanceId();

        // Stand-in: raised when a new token is issued (as FirebaseInstanceIdService.OnTokenRefresh).
        public event EventHandler<string> TokenRefresh;

        public string Token
        {
            get
            {
                // Always gives a token at once. Firebase's getToken returns null until the token
                // has been generated.
                if (_token == null)
                {
                    _token = "fcm-" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 16);
                    TokenRefresh?.Invoke(this, _token);
                }
                return _token;
            }
        }

        public void DeleteInstanceId()
        {
            // Only clears the field. Firebase's deleteInstanceId is a blocking network call that
            // must not run on the main thread.
            _token = null;
        }
    }
}
