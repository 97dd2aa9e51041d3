// Stand-in of Microsoft.AppCenter (core, Crashes, Analytics): only the members Alrerel calls; what is tracked is recorded locally.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object _sync = new object();
        private static Type[] _services = new Type[0];

        public static bool Configured { get; private set; }

        public static string AppSecret { get; private set; }

        /// <summary>The user id set last; each tracked error and event carries it.</summary>
        public static string UserId { get; private set; }

        public static IReadOnlyList<Type> Services
        {
            get
            {
                lock (_sync)
                {
                    return _services.ToList();
                }
            }
        }

        /// <summary>
        /// Only stores the secret and the service types, and sends nothing; a later call replaces
        /// AppSecret and adds any new types.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_sync)
            {
                AppSecret = appSecret;
                _services = _services.Concat(services ?? new Type[0]).Distinct().ToArray();
                Configured = true;
            }
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        public string Text => Encoding.UTF8.GetString(Data);

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog
            {
                FileName = fileName,
                ContentType = "text/plain",
                Data = Encoding.UTF8.GetBytes(text ?? string.Empty)
            };
        }
    }

    public class TrackedError
    {
        public Exception Exception { get; set; }
        public IReadOnlyDictionary<string, string> Properties { get; set; }
        public IReadOnlyList<ErrorAttachmentLog> Attachments { get; set; }
        public string UserId { get; set; }
        public DateTimeOffset Time { get; set; }
    }

    public class Crashes
    {
        private static readonly List<TrackedError> _errors = new List<TrackedError>();

        /// <summary>Every error tracked so far, oldest first.</summary>
        public static IReadOnlyList<TrackedError> Errors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.ToList();
                }
            }
        }

        /// <summary>
        /// Stores the error here even when Crashes was never started, where the real SDK ignores
        /// the call; nothing is sent.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var error = new TrackedError
            {
                Exception = exception,
                Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>()),
                Attachments = (attachments ?? new ErrorAttachmentLog[0]).Where(a => a != null).ToList(),
                UserId = AppCenter.UserId,
                Time = DateTimeOffset.Now
            };
            lock (_errors)
            {
                _errors.Add(error);
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class TrackedEvent
    {
        public string Name { get; set; }
        public IReadOnlyDictionary<string, string> Properties { get; set; }
        public string UserId { get; set; }
        public DateTimeOffset Time { get; set; }
    }

    public class Analytics
    {
        private static readonly List<TrackedEvent> _events = new List<TrackedEvent>();

        /// <summary>Every event tracked so far, oldest first.</summary>
        public static IReadOnlyList<TrackedEvent> Events
        {
            get
            {
                lock (_events)
                {
                    return _events.ToList();
                }
            }
        }

        /// <summary>
        /// Records every event here, even before Analytics is started and without the real SDK's
        /// limits on names and properties; nothing is sent.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var tracked = new TrackedEvent
            {
                Name = name,
                Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>()),
                UserId = AppCenter.UserId,
                Time = DateTimeOffset.Now
            };
            lock (_events)
            {
                _events.Add(tracked);
            }
        }
    }
}
