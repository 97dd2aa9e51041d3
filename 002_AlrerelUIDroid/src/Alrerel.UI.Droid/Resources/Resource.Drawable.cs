// Xamarin.Android puts Resource in the project's root namespace (Alrerel.Droid): the renderers use it bare.
global using Resource = Alrerel.UI.Droid.Resource;

#pragma warning disable 1591

namespace Alrerel.UI.Droid
{
    public partial class Resource
    {
        // The drawables in Resources/drawable, numbered as aapt numbers them.
        public partial class Drawable
        {
            // aapt resource value: 0x7f020000
            public const int delete1 = 2130837504;

            // aapt resource value: 0x7f020001
            public const int delete2 = 2130837505;

            // aapt resource value: 0x7f020002
            public const int effect_entry_bottom_line = 2130837506;

            // aapt resource value: 0x7f020003
            public const int underline_black_thin = 2130837507;

            static Drawable()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Drawable()
            {
            }
        }
    }
}
#pragma warning restore 1591
