/*
 * Tints a drawable with a Xamarin.Forms colour. SrcIn keeps the drawable's alpha, its shape, and
 * paints every visible pixel that colour.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;

namespace Alrerel.Droid.Extensions
{
    public static class DrawableExtensions
    {
        public static void SetColorFilter(this Drawable drawable, Xamarin.Forms.Color color)
        {
            drawable.SetColorFilter(new PorterDuffColorFilter(color.ToAndroid(), PorterDuff.Mode.SrcIn));
        }
    }
}
