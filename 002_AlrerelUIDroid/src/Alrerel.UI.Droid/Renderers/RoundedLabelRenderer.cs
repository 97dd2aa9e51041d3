/*
 * Android label renderer that gives a RoundedLabel a rounded, bordered background. On element
 * change it builds one GradientDrawable from the label's background colour, border width and
 * colour, and corner radius, converting the radius from dp to pixels. It then installs that
 * drawable as the view background. Later property changes only recolour that drawable's fill, and
 * only for RoundedBackgroundColor.
 */
using Android.Content.Res;
using Android.Util;
using Alrerel.UI.Controls;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Xamarin.Forms.Platform.Android.AppCompat;
using Android.Graphics.Drawables;
using Android.Content;

namespace Alrerel.Droid.Renderers
{

    public class RoundedLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Created in OnElementChanged and reused later for recolouring; stays null until an
        /// element arrives.
        /// </summary>
        private GradientDrawable _gradientBackground;
        private RoundedLabel view;
        public RoundedLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(
        ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            view = (RoundedLabel)Element;
            // Returns without building a background when no element is attached.
            if (view == null)
                return;
            _gradientBackground = new GradientDrawable();
            _gradientBackground.SetColor(
            view.RoundedBackgroundColor.ToAndroid());
            // The border width is truncated to whole pixels (1.8 becomes 1) and, unlike the
            // radius, is not converted from dp.
            _gradientBackground.SetStroke((int)view.RoundedBorderWidth, view.RoundedBorderColor.ToAndroid());
            _gradientBackground.SetCornerRadius(
            DpToPixels(this.Context,
            Convert.ToSingle(view.RoundedCornerRadius)));
            this.SetBackground(_gradientBackground);
        }

        protected override void OnElementPropertyChanged(object sender,
        PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Compares the property by its string name; other rounded properties are not reapplied
            // here.
            if (e.PropertyName.Equals(
            "RoundedBackgroundColor"))
            {
                _gradientBackground.SetColor(
                view.RoundedBackgroundColor.ToAndroid());
            }
        }

        /// <summary>
        /// Scales by the display density: at density 2.0, 8 dp returns 16 pixels.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics =
            context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(
            ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
