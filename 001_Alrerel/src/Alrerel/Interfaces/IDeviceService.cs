/*
 * Gives access to device features: version, file paths, settings, calls and native alerts.
 */
using System;

namespace Alrerel.Interfaces
{
    public interface IDeviceService
    {
        string GetVersion();

        string GetSystemFilePath(string fileName);

        void OpenSettings();

        void OpenLocationSetting();

        void MakePhoneCall(string number);

        void ShowNativeAlert(string title, string message, string button, Action onClick);
    }
}
