// Stand-in of AndroidX (Core, AppCompat Toolbar, DrawerLayout): only the members the Alrerel renderers call.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);
    }
}

namespace AndroidX.Core.View
{
    // Holds the namespace that ViewExtensions imports; nothing in it is called.
    internal static class NamespaceAnchor
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    // Child 0 is the navigation button: clicking it calls the navigation listener.
    public class Toolbar : ViewGroup
    {
        private View.IOnClickListener _navigationListener;

        public Toolbar(Context context)
            : base(context)
        {
            var navigationButton = new ImageView(context);
            navigationButton.Click += (s, e) => _navigationListener?.OnClick(navigationButton);
            AddView(navigationButton);
        }

        public string Title { get; set; }

        public void SetNavigationOnClickListener(View.IOnClickListener listener) => _navigationListener = listener;
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        private bool _open;

        public DrawerLayout(Context context)
            : base(context)
        {
        }

        public event EventHandler DrawerOpened;

        public event EventHandler DrawerClosed;

        /// <summary>
        /// The gravity is ignored, so one open flag serves every edge, while AndroidX keeps a state
        /// for each drawer view with that gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => _open;

        public void OpenDrawer(int gravity)
        {
            if (!_open)
            {
                _open = true;
                DrawerOpened?.Invoke(this, EventArgs.Empty);
            }
        }

        public void CloseDrawer(int gravity)
        {
            if (_open)
            {
                _open = false;
                DrawerClosed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
