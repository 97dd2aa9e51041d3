// Stand-in of Plugin.Permissions: only the members Alrerel calls; requests are answered by the phone stand-in's handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Calendar,
        Camera,
        Contacts,
        Location,
        Microphone,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Storage,
        Speech,
        LocationAlways,
        LocationWhenInUse,
        MediaLibrary
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new PermissionsImplementation();
    }

    public class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location)
        {
        }
    }

    public class MicrophonePermission : BasePermission
    {
        public MicrophonePermission() : base(Permission.Microphone)
        {
        }
    }

    public class CameraPermission : BasePermission
    {
        public CameraPermission() : base(Permission.Camera)
        {
        }
    }

    public class StoragePermission : BasePermission
    {
        public StoragePermission() : base(Permission.Storage)
        {
        }
    }

    /// <summary>The phone's permission state. As on Android, a permission never granted reads as Denied.</summary>
    public class PermissionsImplementation : IPermissions
    {
        /// <summary>Status per permission; a missing entry is Denied.</summary>
        public ConcurrentDictionary<Permission, PermissionStatus> Statuses { get; } = new ConcurrentDictionary<Permission, PermissionStatus>();

        /// <summary>Asked for each permission the app requests that is not granted yet; null grants every request.</summary>
        public Func<Permission, Task<PermissionStatus>> RequestHandler { get; set; }

        /// <summary>Raised when the app opens its settings screen.</summary>
        public event EventHandler AppSettingsOpened;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied);
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return CheckPermissionStatusAsync(new T().Permission);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                results[permission] = await RequestAsync(permission).ConfigureAwait(false);
            }
            return results;
        }

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            return RequestAsync(new T().Permission);
        }

        /// <summary>True once a request for the permission was denied, as Android's rationale flag.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(Statuses.TryGetValue(permission, out var status) && status == PermissionStatus.Denied);
        }

        /// <summary>
        /// Only raises the event and returns true, whereas Plugin.Permissions opens the app's page
        /// in the system settings.
        /// </summary>
        public bool OpenAppSettings()
        {
            AppSettingsOpened?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private async Task<PermissionStatus> RequestAsync(Permission permission)
        {
            var current = await CheckPermissionStatusAsync(permission).ConfigureAwait(false);
            if (current == PermissionStatus.Granted)
            {
                return current;
            }
            // A permission that is not granted goes to the handler on every request, even after a
            // denial. A real phone can refuse a repeated request without asking, as iOS does once
            // the user has denied it.
            var handler = RequestHandler;
            var status = handler == null ? PermissionStatus.Granted : await handler(permission).ConfigureAwait(false);
            Statuses[permission] = status;
            return status;
        }
    }
}
