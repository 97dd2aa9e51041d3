// Stand-in of Plugin.Geolocator: only the members Alrerel calls; the fix is the one the phone stand-in sets.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Holds only latitude, longitude, accuracy and time; the real plug-in's Position also carries
    /// altitude, heading and speed.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.Now;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public override string ToString()
        {
            return FormattableString.Invariant($"{Latitude}, {Longitude}");
        }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; } = new GeolocatorImplementation();
    }

    /// <summary>The phone's GPS: <see cref="CurrentPosition"/> is the fix (null = none); location needs the Location permission.</summary>
    public class GeolocatorImplementation : IGeolocator
    {
        private readonly object _sync = new object();
        private Position _current;
        private Position _lastKnown;

        public bool IsGeolocationAvailable { get; set; } = true;

        /// <summary>The location switch in the phone's settings.</summary>
        public bool IsGeolocationEnabled { get; set; } = true;

        public Position CurrentPosition
        {
            get
            {
                lock (_sync)
                {
                    return _current;
                }
            }
            set
            {
                lock (_sync)
                {
                    _current = value;
                    _lastKnown = value ?? _lastKnown;
                }
            }
        }

        /// <summary>The last fix the phone had, even when it has none now; null if it never had one or location is off.</summary>
        public async Task<Position> GetLastKnownLocationAsync()
        {
            await RequireLocationPermission().ConfigureAwait(false);
            if (!IsGeolocationAvailable || !IsGeolocationEnabled)
            {
                return null;
            }
            lock (_sync)
            {
                return Copy(_lastKnown);
            }
        }

        /// <summary>The current fix; throws PositionUnavailable when location is off or there is no fix.</summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            // Ignores the timeout and includeHeading and checks the token only once, before the
            // permission step; the real plug-in waits up to the timeout for a fix, while here a
            // missing fix fails at once.
            token?.ThrowIfCancellationRequested();
            await RequireLocationPermission().ConfigureAwait(false);
            var position = IsGeolocationAvailable && IsGeolocationEnabled ? CurrentPosition : null;
            if (position == null)
            {
                throw new GeolocationException(GeolocationError.PositionUnavailable);
            }
            return Copy(position);
        }

        // As the real plug-in: check the permission, ask for it when missing, fail when refused.
        private static async Task RequireLocationPermission()
        {
            var permissions = CrossPermissions.Current;
            if (await permissions.CheckPermissionStatusAsync(Permission.Location).ConfigureAwait(false) == PermissionStatus.Granted)
            {
                return;
            }
            var results = await permissions.RequestPermissionsAsync(Permission.Location).ConfigureAwait(false);
            if (!results.TryGetValue(Permission.Location, out var status) || status != PermissionStatus.Granted)
            {
                throw new GeolocationException(GeolocationError.Unauthorized);
            }
        }

        private static Position Copy(Position position)
        {
            return position == null ? null : new Position
            {
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                Accuracy = position.Accuracy,
                Timestamp = position.Timestamp
            };
        }
    }
}
