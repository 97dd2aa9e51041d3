/*
 * Records every tracked exception in a list, whichever overload is called, so tests can assert on
 * it, while events are dropped and the log fetch returns an empty string.
 */
using System;
using System.Collections.Generic;
using Alrerel.Interfaces;

namespace Alrerel.Tests
{
    public class TestTracker : ITracker
    {
        public List<Exception> Exceptions { get; } = new List<Exception>();

        public void TrackEvent(string name, Dictionary<string, string> properties = null) { }

        public void TrackException(Exception exception) => Exceptions.Add(exception);

        /// <summary>
        /// The message and properties overloads drop their extra argument and keep only the
        /// exception.
        /// </summary>
        public void TrackException(Exception exception, string message) => Exceptions.Add(exception);

        public void TrackException(Exception exception, Dictionary<string, string> properties) => Exceptions.Add(exception);

        public void TrackDevModeException(Exception exception, string message, bool isDevModeActive) => Exceptions.Add(exception);

        public string FetchLogcatEntries() => "";
    }
}
