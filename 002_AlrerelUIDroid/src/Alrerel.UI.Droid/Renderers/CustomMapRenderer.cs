/*
 * Android renderer for the shared CustomMap control. It reports long presses on the native Google
 * map back to that control as positions, and it moves the camera whenever the control's Center
 * property changes. The long-press handler is attached once the native map is ready and detached
 * when an old element is replaced. A new center becomes a bounding box clamped to 85° north and
 * south, and the camera jumps to it without animation.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Alrerel.UI.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Android.Content.PM;

[assembly: ExportRenderer(typeof(CustomMap), typeof(Alrerel.Droid.Renderers.CustomMapRenderer))]

namespace Alrerel.Droid.Renderers
{
    public class CustomMapRenderer : MapRenderer
    {
        private GoogleMap _googleMap;

        /// <summary>
        /// Yields null when the element is not a CustomMap, and the long-press handler checks for
        /// this.
        /// </summary>
        private CustomMap FormsMap => Element as CustomMap;

        public CustomMapRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            // Unhooks the handler from the stored map so long presses stop being raised on an
            // element that has been replaced.
            if (e.OldElement != null && _googleMap != null)
                _googleMap.MapLongClick -= OnMapLongClick;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (CustomMap.CenterProperty.PropertyName.Equals(e.PropertyName))
            {
                MoveToNewRegion(FormsMap.Center, animate: false);
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            _googleMap = map;
            _googleMap.MapLongClick += OnMapLongClick;
        }

        private void OnMapLongClick(object sender, GoogleMap.MapLongClickEventArgs e)
        {
            if (FormsMap == null)
                return;

            // Converts the native LatLng into a Forms Position before handing it to the control.
            var point = new Position(e.Point.Latitude, e.Point.Longitude);
            FormsMap.RaiseMapLongPress(point);
        }

        private void MoveToNewRegion(MapSpan span, bool animate = false)
        {
            var map = NativeMap;
            // Returns early if the native map does not exist yet.
            if (map == null)
                return;

            // Limits the span's north and south edges to 85° latitude before the corners are
            // computed.
            span = span.ClampLatitude(85, -85);

            // For a span centred at (0, 0) that is 10° tall and 20° wide, NE is (5, 10) and SW is
            // (-5, -10).
            var ne = new LatLng(span.Center.Latitude + span.LatitudeDegrees / 2, span.Center.Longitude + span.LongitudeDegrees / 2);
            var sw = new LatLng(span.Center.Latitude - span.LatitudeDegrees / 2, span.Center.Longitude - span.LongitudeDegrees / 2);

            // A padding of 0 fits the bounds exactly to the map view.
            var update = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(sw, ne), 0);

            // An IllegalStateException from the camera call is caught and ignored, so the camera
            // stays where it was.
            try
            {
                if (animate)
                    map.AnimateCamera(update);
                else
                    map.MoveCamera(update);
            }
            catch (Java.Lang.IllegalStateException)
            { }
        }
    }
}
