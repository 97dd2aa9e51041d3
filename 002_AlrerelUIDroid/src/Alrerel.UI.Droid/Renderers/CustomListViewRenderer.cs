/*
 * Registers a ListView renderer for CustomListView. When a new element arrives, it hides the row
 * selection highlight if rows are not selectable, and turns the vertical scrollbar on or off from
 * the Scrollable flag.
 */
using Xamarin.Forms.Platform.Android;
using Alrerel.UI.Controls;
using Xamarin.Forms;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(CustomListView), typeof(Alrerel.Droid.Renderers.CustomListViewRenderer))]

namespace Alrerel.Droid.Renderers
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        public CustomListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                var customListView = (CustomListView)e.NewElement;

                if (!customListView.RowsSelectable)
                {
                    // A transparent selector keeps taps from showing a highlight.
                    Control.SetSelector(Android.Resource.Color.Transparent);
                }

                // Scrollable sets only whether the vertical scrollbar is shown.
                Control.VerticalScrollBarEnabled = customListView.Scrollable;
            }
        }
    }
}
