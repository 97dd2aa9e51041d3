// Stand-in of Xamarin.GooglePlayServices.Maps (Android.Gms.Maps): only the members the Alrerel renderers call.
using System;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Widget;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        /// <summary>
        /// Longitudes are simply averaged here; Android's getCenter also handles bounds that cross
        /// the 180th meridian, where this stub centres on the wrong side of the globe.
        /// </summary>
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);
    }
}

namespace Android.Gms.Maps
{
    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLngBounds bounds, int padding)
        {
            Bounds = bounds;
            Padding = padding;
        }

        public LatLngBounds Bounds { get; }

        public int Padding { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(bounds, padding);
    }

    // The map keeps where its camera looks; PerformLongClick is what a long press on it does.
    public sealed class GoogleMap : Java.Lang.Object
    {
        public event EventHandler<MapLongClickEventArgs> MapLongClick;

        // Stand-in: the region the camera shows (null until moved).
        public LatLngBounds CameraBounds { get; private set; }

        public void MoveCamera(CameraUpdate update) => CameraBounds = update.Bounds;

        /// <summary>
        /// The camera jumps at once here, while the real map moves there over an animation.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => CameraBounds = update.Bounds;

        public void PerformLongClick(LatLng point) => MapLongClick?.Invoke(this, new MapLongClickEventArgs(point));

        public sealed class MapLongClickEventArgs : EventArgs
        {
            public MapLongClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }
    }

    public class MapView : FrameLayout
    {
        public MapView(Context context)
            : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();
    }
}
