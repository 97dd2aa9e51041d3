// Stand-in of Plugin.DeviceInfo: only the members Alrerel calls; plain, settable values describing the Android phone stand-in.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        iOS,
        Android,
        WindowsPhone,
        Windows,
        WindowsTablet,
        SurfaceHub,
        Xbox,
        IoT,
        UWP,
        macOS,
        tvOS,
        watchOS,
        GTK
    }

    public enum Idiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch,
        Car
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        string Manufacturer { get; }
        string DeviceName { get; }
        string Version { get; }
        Version VersionNumber { get; }
        string AppVersion { get; }
        string AppBuild { get; }
        Platform Platform { get; }
        Idiom Idiom { get; }
        bool IsDevice { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; set; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        /// <summary>
        /// A random 16-character hex id, new for each instance, where the real plug-in returns the
        /// phone's Android id, which stays the same between runs.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 16);
        public string Model { get; set; } = "Phone stand-in";
        public string Manufacturer { get; set; } = "Alrerel";
        public string DeviceName { get; set; } = "phone-stand-in";
        public string Version { get; set; } = "13";
        public Version VersionNumber => System.Version.TryParse(Version.Contains(".") ? Version : Version + ".0", out var number) ? number : null;
        public string AppVersion { get; set; } = "1.0.0";
        public string AppBuild { get; set; } = "1";
        public Platform Platform { get; set; } = Platform.Android;
        public Idiom Idiom { get; set; } = Idiom.Phone;
        /// <summary>False: this is an emulated phone, not a real device.</summary>
        public bool IsDevice { get; set; }
    }
}
