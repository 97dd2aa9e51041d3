/*
 * Android page renderer that adds no behaviour to the Xamarin.Forms PageRenderer: the constructor
 * passes the context to the base class, and OnAttachedToWindow only calls the base implementation.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Alrerel.UI.Controls;
using Xamarin.Forms;
using AViews = global::Android.Views;
using Color = Android.Graphics.Color;
using AndroidString = Android.Content.Res.Resources;

namespace Alrerel.Droid.Renderers
{
    public class CustomPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public CustomPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }
    }
}
