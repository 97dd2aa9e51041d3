// Stand-in of Xamarin.Forms.Maps (Map, Pin, Position, MapSpan, Distance): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps;

public enum MapType
{
    Street,
    Satellite,
    Hybrid
}

public enum PinType
{
    Generic,
    Place,
    SavedPin,
    SearchResult
}

public struct Position : IEquatable<Position>
{
    public Position(double latitude, double longitude)
    {
        Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
        Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
    }

    public double Latitude { get; }

    public double Longitude { get; }

    public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

    public override bool Equals(object obj) => obj is Position other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

    public static bool operator ==(Position a, Position b) => a.Equals(b);

    public static bool operator !=(Position a, Position b) => !a.Equals(b);

    public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
}

public struct Distance
{
    private const double MetersPerMile = 1609.344;

    public Distance(double meters)
    {
        Meters = meters;
    }

    public double Meters { get; }

    public double Kilometers => Meters / 1000.0;

    public double Miles => Meters / MetersPerMile;

    public static Distance FromMeters(double meters) => new Distance(meters);

    public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000.0);

    public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
}

public sealed class MapSpan
{
    private const double EarthCircumferenceKm = 40075.016686;

    public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
    {
        Center = center;
        LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-06), 90.0);
        LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-06), 180.0);
    }

    public Position Center { get; }

    public double LatitudeDegrees { get; }

    public double LongitudeDegrees { get; }

    /// <summary>
    /// Both spans are converted with the equator's km per degree, so the longitude span is not
    /// narrowed toward the poles. Xamarin.Forms multiplies it by the cosine of the centre latitude.
    /// For a 1-degree square at latitude 60, this stub gives about 55.7 km where Xamarin.Forms
    /// gives about 27.8 km.
    /// </summary>
    public Distance Radius => Distance.FromKilometers(Math.Min(LatitudeDegrees, LongitudeDegrees) / 2 * EarthCircumferenceKm / 360);

    public static MapSpan FromCenterAndRadius(Position center, Distance radius)
    {
        var latitudeDegrees = radius.Kilometers / (EarthCircumferenceKm / 360);
        var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
        return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
    }

    public MapSpan ClampLatitude(double north, double south)
    {
        var northPole = Math.Min(north, Center.Latitude + LatitudeDegrees / 2);
        var southPole = Math.Max(south, Center.Latitude - LatitudeDegrees / 2);
        var latitude = Math.Max(Math.Min(Center.Latitude, north), south);
        return new MapSpan(new Position(latitude, Center.Longitude), Math.Max(northPole - southPole, 0), LongitudeDegrees);
    }
}

public class PinClickedEventArgs : EventArgs
{
    public bool HideInfoWindow { get; set; }
}

public class Pin : Element
{
    public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
    public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
    public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);
    public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);

    public event EventHandler<PinClickedEventArgs> MarkerClicked;

    public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }

    public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

    public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

    public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }

    // What the platform does when the user taps the pin's marker.
    public bool SendMarkerClick()
    {
        var args = new PinClickedEventArgs();
        MarkerClicked?.Invoke(this, args);
        return args.HideInfoWindow;
    }
}

public class Map : View
{
    public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
    public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
    public static readonly BindableProperty HasZoomEnabledProperty = BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

    private readonly ObservableCollection<Pin> _pins;
    private MapSpan _visibleRegion;

    public Map()
    {
        _pins = ElementCollection<Pin>.Logical(this);
    }

    public Map(MapSpan region)
        : this()
    {
        LastMoveToRegion = region;
        // In Xamarin.Forms, VisibleRegion stays null until the platform map reports its region;
        // this stub sets it at construction.
        _visibleRegion = region;
    }

    public IList<Pin> Pins => _pins;

    public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }

    public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }

    public bool HasZoomEnabled { get => (bool)GetValue(HasZoomEnabledProperty); set => SetValue(HasZoomEnabledProperty, value); }

    public MapSpan LastMoveToRegion { get; private set; }

    public MapSpan VisibleRegion
    {
        get => _visibleRegion;
        internal set
        {
            OnPropertyChanging(nameof(VisibleRegion));
            _visibleRegion = value;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    public void MoveToRegion(MapSpan mapSpan)
    {
        LastMoveToRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        // Here VisibleRegion changes at once and raises its property events. In Xamarin.Forms only
        // the platform renderer sets it, after the native map has moved.
        VisibleRegion = mapSpan;
    }
}
