/*
 * Extension methods that give an Android view a GradientDrawable background with a fill colour,
 * corner radius and border taken from a RoundedContentView or Button. InitializeFrom builds a new
 * drawable and then applies radius and border to it. UpdateFrom reapplies only what a changed
 * property affects. UpdateBorder and UpdateCornerRadius change only a background that is already a
 * GradientDrawable and otherwise do nothing, so InitializeFrom must run first.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Alrerel.UI.Controls;
using AndroidX.Core.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Xamarin.Forms.Button;
using Color = Xamarin.Forms.Color;
using Debug = System.Diagnostics.Debug;

namespace Alrerel.Droid.Renderers
{
    public static class ViewExtensions
    {
        public static void InitializeFrom(
        this global::Android.Views.View nativeControl,
            Alrerel.UI.Controls.RoundedContentView formsControl)
        {
            if (nativeControl == null || formsControl == null)
                return;

            // A new drawable is created on every call, which replaces any earlier background
            // together with its radius and stroke. They are then set again below.
            GradientDrawable background = new GradientDrawable();
            background.SetColor(formsControl.BackgroundColor.ToAndroid());
            SetBackgroundDrawabale(nativeControl, background);


            nativeControl.UpdateCornerRadius(
                formsControl.CornerRadius);

            nativeControl.UpdateBorder(
                formsControl.BorderColor,
                formsControl.BorderWidth);
        }

        public static void InitializeFrom(
            this global::Android.Views.View nativeControl, Button formsControl)
        {
            if (nativeControl == null || formsControl == null)
                return;

            GradientDrawable background = new GradientDrawable();
            background.SetColor(formsControl.BackgroundColor.ToAndroid());
            SetBackgroundDrawabale(nativeControl, background);


            nativeControl.UpdateCornerRadius(
                formsControl.CornerRadius);

            nativeControl.UpdateBorder(
                formsControl.BorderColor,
                (int)formsControl.BorderWidth);
        }

        private static void SetBackgroundDrawabale(global::Android.Views.View nativeControl, GradientDrawable background)
        {
            // JellyBean and later use the Background property, while older versions fall back to
            // SetBackgroundDrawable.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                nativeControl.Background = background;
            }
            else
            {
                nativeControl.SetBackgroundDrawable(background);
            }
        }

        public static void UpdateFrom(
            this global::Android.Views.View nativeControl,
            RoundedContentView formsControl,
            string propertyChanged)
        {
            if (nativeControl == null || formsControl == null)
                return;

            // A background-colour change rebuilds the whole drawable with the current radius and
            // border.
            if (propertyChanged == VisualElement.BackgroundColorProperty.PropertyName)
                nativeControl.InitializeFrom(formsControl);

            if (propertyChanged == RoundedContentView.CornerRadiusProperty.PropertyName)
                nativeControl.UpdateCornerRadius(formsControl.CornerRadius);

            // Sets the colour again on the drawable just built by InitializeFrom.
            if (propertyChanged == VisualElement.BackgroundColorProperty.PropertyName)
            {
                var drawable = nativeControl.Background as GradientDrawable;
                if (drawable != null)
                {
                    drawable.SetColor(
                    formsControl.BackgroundColor.ToAndroid());
                }
            }

            // A change to border colour or border width applies both values together, so each
            // update uses the current value of the other.
            if (propertyChanged == RoundedContentView.BorderColorProperty.PropertyName)
                nativeControl.UpdateBorder(formsControl.BorderColor, formsControl.BorderWidth);

            if (propertyChanged == RoundedContentView.BorderWidthProperty.PropertyName)
                nativeControl.UpdateBorder(formsControl.BorderColor, formsControl.BorderWidth);
        }

        public static void UpdateBorder(
        this global::Android.Views.View nativeControl, Xamarin.Forms.Color color, int thickness)
        {
            var border = nativeControl.Background as GradientDrawable;
            if (border != null)
            {
                // The stroke is twice the given thickness. For example, 3 gives a 6-pixel stroke.
                int borderscale = thickness * 2;
                border.SetStroke(borderscale, color.ToAndroid());
            }
        }

        public static void UpdateCornerRadius(
            this global::Android.Views.View nativeControl,
                double cornerRadius)
        {
            var border = nativeControl.Background as GradientDrawable;
            if (border != null)
            {
                border.SetCornerRadius(
                    (float)(cornerRadius * 3.7)
                );
            }
        }
    }
}
