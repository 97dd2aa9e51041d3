/*
 * Declares the telemetry contract: named events with optional string properties, exceptions with
 * an optional message or property map, an exception call that also takes the dev-mode flag, and
 * retrieval of logcat entries as one string.
 */
using System;
using System.Collections.Generic;

namespace Alrerel.Interfaces
{
    public interface ITracker
    {
        void TrackEvent(string name, Dictionary<string, string> properties = null);

        void TrackException(Exception exception);

        void TrackException(Exception exception, string message);

        void TrackException(Exception exception, Dictionary<string, string> properties);

        void TrackDevModeException(Exception exception, string message, bool isDevModeActive);

        string FetchLogcatEntries();
    }
}
