/*
 * Android renderer for RoundedContentView that passes all styling to the InitializeFrom and
 * UpdateFrom helpers called on the renderer itself. The whole element is applied when it is
 * attached, and each later property change is passed on by name.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using AViews = global::Android.Views;
using Alrerel.UI.Controls;
using Rect = Android.Graphics.Rect;

namespace Alrerel.Droid.Renderers
{
    public class RoundedContentViewRenderer : VisualElementRenderer<RoundedContentView>
    {
        public RoundedContentViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Element is already typed as RoundedContentView, so no cast is needed.
        /// </summary>
        RoundedContentView _formControl
        {
            get { return this.Element; }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<RoundedContentView> e)
        {
            base.OnElementChanged(e);
            // Runs after the base call, so the renderer is already set up for the new element.
            this.InitializeFrom(_formControl);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            this.UpdateFrom(_formControl, e.PropertyName);
        }
    }
}
