/*
 * Android implementations of three small UI services. One checks whether a Xamarin.Forms page has
 * a platform renderer. One hides the soft keyboard. One keeps a status bar style in a static
 * property.
 */
using Alrerel.Interfaces;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Alrerel.Droid.Services
{
    public class RendererResolver : IRendererResolver
    {
        public bool HasRenderer(Page page)
        {
            // True once Xamarin.Forms has created a renderer for the page, that is, after it has
            // been shown.
            return Platform.GetRenderer(page) != null;
        }
    }

    // Hiding the keyboard takes the focus off the view that has it and tells the input method to hide it.
    public class KeyboardHelper : IKeyboardHelper
    {
        private readonly Activity _activity;

        public KeyboardHelper(Activity activity)
        {
            _activity = activity;
        }

        public void HideKeyboard()
        {
            // With no focused view or no content view, nothing is cleared and only the hide
            // request is sent.
            FindFocus(_activity.ContentView)?.ClearFocus();
            ((InputMethodManager)_activity.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(_activity.ContentView?.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Depth-first search in child order that returns the first focused view, or null when none
        /// has focus.
        /// </summary>
        private static Android.Views.View FindFocus(Android.Views.View view)
        {
            if (view == null || view.IsFocused)
                return view;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    var found = FindFocus(group.GetChildAt(i));
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }

    public class StatusBarStyleService : IStatusBarStyleService
    {
        /// <summary>
        /// Static, so every instance shares one value, starting at Dark. SetStyle only stores the
        /// style; it does not change the bar.
        /// </summary>
        public static StatusBarStyle Style { get; private set; } = StatusBarStyle.Dark;

        public void SetStyle(StatusBarStyle style)
        {
            Style = style;
        }
    }
}
