// Stand-in of Plugin.Messaging: only the members Alrerel calls; calls and e-mails are logged for the phone stand-in to show.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Messaging.Abstractions;

namespace Plugin.Messaging.Abstractions
{
    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
        IEmailTask EmailMessenger { get; }
    }

    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(string to, string subject = null, string message = null);
    }
}

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static IMessaging Current { get; set; } = new MessagingImplementation();
    }

    /// <summary>A call or an e-mail the app handed to the phone.</summary>
    public class MessagingAction
    {
        public MessagingAction(string kind, string to, string subject = null, string body = null)
        {
            Kind = kind;
            To = to;
            Subject = subject;
            Body = body;
            Time = DateTimeOffset.Now;
        }

        /// <summary>"phone" or "email".</summary>
        public string Kind { get; }
        public string To { get; }
        public string Subject { get; }
        public string Body { get; }
        public DateTimeOffset Time { get; }

        public override string ToString()
        {
            return Kind == "phone" ? $"[phone] calling {To}" : $"[email] to {To}: {Subject}";
        }
    }

    public class MessagingImplementation : IMessaging, IPhoneCallTask, IEmailTask
    {
        private readonly List<MessagingAction> _log = new List<MessagingAction>();

        public IPhoneCallTask PhoneDialer => this;
        public IEmailTask EmailMessenger => this;

        /// <summary>
        /// These can be set and are true by default, whereas Plugin.Messaging works out from the
        /// device whether it can make calls or send e-mail.
        /// </summary>
        public bool CanMakePhoneCall { get; set; } = true;
        public bool CanSendEmail { get; set; } = true;

        /// <summary>Every call and e-mail so far, oldest first.</summary>
        public IReadOnlyList<MessagingAction> Log
        {
            get
            {
                lock (_log)
                {
                    return _log.ToList();
                }
            }
        }

        /// <summary>Raised for each call or e-mail (e.g. to print "[phone] calling 911").</summary>
        public event EventHandler<MessagingAction> Performed;

        public void MakePhoneCall(string number, string name = null)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            if (CanMakePhoneCall)
            {
                // The call is only recorded and announced through Performed, where
                // Plugin.Messaging hands the number to the phone's dialer.
                Record(new MessagingAction("phone", number.Trim()));
            }
        }

        public void SendEmail(string to, string subject = null, string message = null)
        {
            if (CanSendEmail)
            {
                Record(new MessagingAction("email", to, subject, message));
            }
        }

        private void Record(MessagingAction action)
        {
            lock (_log)
            {
                _log.Add(action);
            }
            Performed?.Invoke(this, action);
        }
    }
}
