// Stand-in of Mono.Android (Android.App, Android.Content, Android.OS, Android.Util, Android.Text, Android.Runtime, Android.Resource): only the members the Alrerel renderers and a launcher activity call.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private Resources _resources;

        public Resources Resources => _resources ?? (_resources = new Resources());

        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        /// <summary>
        /// This value is fixed in this stub; Android gives the running app's package name.
        /// </summary>
        public string PackageName => "com.alrerel.mobile";

        public const string InputMethodService = "input_method";

        /// <summary>
        /// Only the input method service is returned in this stub; other names give null, where
        /// Android returns the named service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == InputMethodService ? InputMethodManager.Keyboard : null;

        // Stand-in: the screen an intent opens (settings, browser) is the phone's; it shows the intent.
        public static event EventHandler<Intent> ActivityStarted;

        public void StartActivity(Intent intent)
        {
            ActivityStarted?.Invoke(this, intent ?? throw new ArgumentNullException(nameof(intent)));
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        LayoutDirection = 8192,
        FontScale = 1073741824
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }
}

namespace Android.Content.Res
{
    // A phone of 360 x 640 at density 1; drawables load from their ids.
    public class Resources : Java.Lang.Object
    {
        // Framework ids the code looks up by name ("package:type/name").
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>
        {
            ["android:id/search_close_btn"] = 0x01020240,
            ["android:id/search_src_text"] = 0x01020241,
            ["android:id/search_plate"] = 0x01020242
        };

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 1, WidthPixels = 360, HeightPixels = 640 };

        /// <summary>
        /// Only the three search-view ids listed resolve in this stub; any other name gives 0,
        /// where Android finds every defined resource.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var key = name.Contains(":") ? name : $"{defPackage}:{defType}/{name}";
            return _ids.TryGetValue(key, out var id) ? id : 0;
        }

        // The app's drawables are XML shapes (placeholder icons of 24 x 24); framework colours load as colour drawables.
        public Drawable GetDrawable(int id)
        {
            if (id == 0)
            {
                throw new NotFoundException("Resource ID #0x0");
            }
            if (id == Android.Resource.Color.Transparent)
            {
                return new ColorDrawable(Color.Transparent) { ResourceId = id };
            }
            var shape = new GradientDrawable { ResourceId = id };
            shape.SetSize(24, 24);
            return shape;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px,
        Dip,
        Sp,
        Pt,
        In,
        Mm
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }

    public class TypedValue : Java.Lang.Object
    {
        /// <summary>
        /// Sp scales by Density in this stub, where Android uses ScaledDensity, which includes the
        /// font scale. Pt, in and mm use 160 × Density here instead of the screen's xdpi.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            var dpi = 160 * metrics.Density;
            switch (unit)
            {
                case ComplexUnitType.Dip:
                case ComplexUnitType.Sp:
                    return value * metrics.Density;
                case ComplexUnitType.Pt:
                    return value * dpi / 72;
                case ComplexUnitType.In:
                    return value * dpi;
                case ComplexUnitType.Mm:
                    return value * dpi / 25.4f;
                default:
                    return value;
            }
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBean = 16,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always R in this stub; on a phone it is the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Xamarin.Android rewrites library resource ids here; the ids of this app are constants already.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Text
{
    public interface IInputFilter
    {
        // What to put in place of source[start..end) when it replaces dest[dstart..dend); null keeps it as it is.
        string Filter(string source, int start, int end, string dest, int dstart, int dend);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }

        /// <summary>
        /// Unlike Android's LengthFilter, this stub keeps a cut that splits a surrogate pair
        /// instead of dropping its high half.
        /// </summary>
        public string Filter(string source, int start, int end, string dest, int dstart, int dend)
        {
            var keep = Max - (dest.Length - (dend - dstart));
            if (keep <= 0)
            {
                return "";
            }
            return keep >= end - start ? null : source.Substring(start, keep);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public string Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }

        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    // An activity on a screen of DisplayMetrics' size; the Perform* methods are what Android does to run it.
    public class Activity : Context
    {
        // Stand-in: the view SetContentView put on the screen.
        public View ContentView { get; private set; }

        public bool IsFinishing { get; private set; }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy() => OnDestroy();

        public void SetContentView(View view)
        {
            // The keyboard of the window replaced goes with it.
            InputMethodManager.Keyboard.HideSoftInputFromWindow(ContentView?.WindowToken, HideSoftInputFlags.None);
            ContentView?.DispatchDetachedFromWindow();
            ContentView = view;
            view.Token = new Binder();
            view.DispatchAttachedToWindow();
            view.Layout(0, 0, Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// In this stub Finish only sets IsFinishing; Android goes on to pause, stop and destroy
        /// the activity, which here needs the Perform* calls.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
