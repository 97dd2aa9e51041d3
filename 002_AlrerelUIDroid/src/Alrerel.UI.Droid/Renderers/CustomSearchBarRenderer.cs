/*
 * Android SearchBar renderer that restyles the native search view. On first attach it walks a
 * fixed chain of child layouts (child 0, then its child 2, then that one's child 1) and makes the
 * last one transparent. It then sets a thin black underline drawable as the background and
 * replaces the close button's image. Each step of the walk is skipped when the child at that index
 * is not a LinearLayout.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using AGraphics = Android.Graphics;

namespace Alrerel.Droid.Renderers
{
    public class CustomSearchBarRenderer : SearchBarRenderer
    {
        /// <summary>
        /// Kept from the constructor for the resource lookup of the close button.
        /// </summary>
        Context context;

        public CustomSearchBarRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
        {
            base.OnElementChanged(e);

            // Runs only when no previous element existed, so the layout walk happens on first
            // attach.
            if (e.OldElement == null && Control != null)
            {
                if (Control.GetChildAt(0) is Android.Widget.LinearLayout searchBarLayout)
                {
                    if (searchBarLayout.GetChildAt(2) is Android.Widget.LinearLayout subLinearLayout_1)
                    {
                        if (subLinearLayout_1.GetChildAt(1) is Android.Widget.LinearLayout subLinearLayout_2)
                        {
                            AGraphics.Drawables.ColorDrawable colorDrawable = new AGraphics.Drawables.ColorDrawable(AGraphics.Color.Transparent);
                            subLinearLayout_2.SetBackground(colorDrawable);
                        }
                    }
                }
            }

            // Unlike the walk above, this runs on every element change.
            Control.Background = AndroidX.Core.Content.ContextCompat.GetDrawable(this.Context, Resource.Drawable.underline_black_thin);

            // Looks up the platform close button by its resource name; if no view is found, the
            // image swap is skipped.
            Android.Widget.ImageView imgClose = (Android.Widget.ImageView)Control.FindViewById(context.Resources.GetIdentifier("android:id/search_close_btn", null, null));
            if (imgClose != null)
            {
                imgClose.SetImageResource(Resource.Drawable.delete1);
            }
        }
    }
}
