/*
 * Holds the delivery settings of a notification. These include priority, severity and category
 * lookups, the response strategy, rollover and transmission strategy names, timing and cycle
 * counts, and many on/off switches for calls, messages, email and stopping rules. Every property
 * has a private backing field with a starting value, and every setter passes through the base
 * class's SetProperty, so whatever that method does on change applies to all of them alike. The
 * class only stores values; it checks no ranges and no combinations of settings.
 */
namespace Alrerel.Models
{
    using Newtonsoft.Json;

    public class NotificationOptions : BaseModel
    {
        /// <summary>
        /// The three lookup fields have no initializer and start null, so readers must handle a
        /// missing priority, severity or category.
        /// </summary>
        private LookupItem priority;
        private LookupItem severity;
        private CategoryLookupItem category;
        /// <summary>
        /// Starts as Broadcast, the same member
        /// NotificationHelper.ReverseResponseStrategyHumanization falls back to for unmatched text.
        /// </summary>
        private NotificationResponseStrategy responseStrategy = NotificationResponseStrategy.Broadcast;
        private string initiatorAlias;
        /// <summary>
        /// One of five flags that start true, along with replayMessage, leaveMessage,
        /// leaveMessageBody and leaveCallbackInfo; every other non-nullable bool starts false.
        /// </summary>
        private bool validateRecipient = true;
        private bool pinRequired = false;
        /// <summary>
        /// These two strings are the only strategy names this class supplies itself.
        /// </summary>
        private string rolloverStrategy = "DEVICE_ROLLOVER";
        private string transmissionStrategy = "ROUND_ROBIN_TRANSMISSION";
        /// <summary>
        /// Stored as whole seconds, so the default of 600 is 10 minutes; deviceDelaySeconds uses
        /// the same default.
        /// </summary>
        private int cycleDelaySeconds = 600;
        /// <summary>
        /// Starts at one; nothing here stops zero or a negative count from being set.
        /// </summary>
        private int cycles = 1;
        private int deviceDelaySeconds = 600;
        /// <summary>
        /// Starts at 0, like scheduledReportIntervalSeconds; neither has a lower bound enforced
        /// here.
        /// </summary>
        private int broadcastDuration = 0;
        private bool alternatesEnabled = false;
        private bool playGreeting = false;
        private bool replayMessage = true;
        private bool confirmResponses = false;
        private bool leaveMessage = true;
        private bool leaveMessageBody = true;
        private bool leaveCallbackInfo = true;
        private bool strictDeviceDelay = false;
        private bool textDevicesOnce = false;
        private bool useAlias = false;
        private bool stopIfFullHuman = false;
        private bool stopIfPartialHuman = false;
        private bool stopIfFullMachine = false;
        private bool stopIfPartialMachine = false;
        private bool reportRecipientsFlag = false;
        private bool selectLanguage = false;
        private bool sendToSubscribers = false;
        private bool callRoutingRollover = false;
        /// <summary>
        /// Starts at 999999 and is stored as given, with no range check, as is calloutWindow below.
        /// </summary>
        private int calloutTarget = 999999;
        private int calloutWindow = 1;
        private int scheduledReportIntervalSeconds = 0;
        /// <summary>
        /// Nullable, so null means no group was chosen, which stays distinct from any numeric id,
        /// including 0.
        /// </summary>
        private int? notificationGroupId = null;
        private bool suppressWarningsForEmail = false;
        /// <summary>
        /// Starts at 1 and is held as a plain int with no range check.
        /// </summary>
        private int emailImportance = 1;
        private bool identicalDeviceSuppression = false;
        private bool signEmails = false;
        private bool expeditedDelivery = false;
        /// <summary>
        /// Nullable, and null is the starting state, kept apart from an explicit true or false.
        /// </summary>
        private bool? canViewAllChildren = null;
        private bool overrideDefaultOnly = false;

        public LookupItem Priority
        {
            get => this.priority;
            set => this.SetProperty(ref this.priority, value);
        }

        public LookupItem Severity
        {
            get => this.severity;
            set => this.SetProperty(ref this.severity, value);
        }

        public CategoryLookupItem Category
        {
            get => this.category;
            set => this.SetProperty(ref this.category, value);
        }

        /// <summary>
        /// Setting this goes through SetProperty like every other setter; no other option changes
        /// along with it.
        /// </summary>
        public NotificationResponseStrategy ResponseStrategy
        {
            get => this.responseStrategy;
            set => this.SetProperty(ref this.responseStrategy, value);
        }

        public string InitiatorAlias
        {
            get => this.initiatorAlias;
            set => this.SetProperty(ref this.initiatorAlias, value);
        }

        public bool ValidateRecipient
        {
            get => this.validateRecipient;
            set => this.SetProperty(ref this.validateRecipient, value);
        }

        public bool PinRequired
        {
            get => this.pinRequired;
            set => this.SetProperty(ref this.pinRequired, value);
        }

        /// <summary>
        /// Accepts any string, including null, without comparing it to known strategy names, so a
        /// misspelling is stored as is.
        /// </summary>
        public string RolloverStrategy
        {
            get => this.rolloverStrategy;
            set => this.SetProperty(ref this.rolloverStrategy, value);
        }

        public string TransmissionStrategy
        {
            get => this.transmissionStrategy;
            set => this.SetProperty(ref this.transmissionStrategy, value);
        }

        /// <summary>
        /// Seconds rather than a TimeSpan; callers converting must multiply minutes by 60, for
        /// example 10 minutes gives 600.
        /// </summary>
        public int CycleDelaySeconds
        {
            get => this.cycleDelaySeconds;
            set => this.SetProperty(ref this.cycleDelaySeconds, value);
        }


        public int Cycles
        {
            get => this.cycles;
            set => this.SetProperty(ref this.cycles, value);
        }

        public int DeviceDelaySeconds
        {
            get => this.deviceDelaySeconds;
            set => this.SetProperty(ref this.deviceDelaySeconds, value);
        }

        public int BroadcastDuration
        {
            get => this.broadcastDuration;
            set => this.SetProperty(ref this.broadcastDuration, value);
        }

        public bool AlternatesEnabled
        {
            get => this.alternatesEnabled;
            set => this.SetProperty(ref this.alternatesEnabled, value);
        }

        public bool PlayGreeting
        {
            get => this.playGreeting;
            set => this.SetProperty(ref this.playGreeting, value);
        }

        public bool ReplayMessage
        {
            get => this.replayMessage;
            set => this.SetProperty(ref this.replayMessage, value);
        }

        public bool ConfirmResponses
        {
            get => this.confirmResponses;
            set => this.SetProperty(ref this.confirmResponses, value);
        }

        public bool LeaveMessage
        {
            get => this.leaveMessage;
            set => this.SetProperty(ref this.leaveMessage, value);
        }

        public bool LeaveMessageBody
        {
            get => this.leaveMessageBody;
            set => this.SetProperty(ref this.leaveMessageBody, value);
        }

        public bool LeaveCallbackInfo
        {
            get => this.leaveCallbackInfo;
            set => this.SetProperty(ref this.leaveCallbackInfo, value);
        }

        public bool StrictDeviceDelay
        {
            get => this.strictDeviceDelay;
            set => this.SetProperty(ref this.strictDeviceDelay, value);
        }

        public bool TextDevicesOnce
        {
            get => this.textDevicesOnce;
            set => this.SetProperty(ref this.textDevicesOnce, value);
        }

        public bool UseAlias
        {
            get => this.useAlias;
            set => this.SetProperty(ref this.useAlias, value);
        }

        /// <summary>
        /// The four stop flags are independent booleans, and this class allows any combination,
        /// including all four set at once.
        /// </summary>
        public bool StopIfFullHuman
        {
            get => this.stopIfFullHuman;
            set => this.SetProperty(ref this.stopIfFullHuman, value);
        }

        public bool StopIfPartialHuman
        {
            get => this.stopIfPartialHuman;
            set => this.SetProperty(ref this.stopIfPartialHuman, value);
        }

        public bool StopIfFullMachine
        {
            get => this.stopIfFullMachine;
            set => this.SetProperty(ref this.stopIfFullMachine, value);
        }

        public bool StopIfPartialMachine
        {
            get => this.stopIfPartialMachine;
            set => this.SetProperty(ref this.stopIfPartialMachine, value);
        }

        public bool ReportRecipientsFlag
        {
            get => this.reportRecipientsFlag;
            set => this.SetProperty(ref this.reportRecipientsFlag, value);
        }

        public bool SelectLanguage
        {
            get => this.selectLanguage;
            set => this.SetProperty(ref this.selectLanguage, value);
        }

        public bool SendToSubscribers
        {
            get => this.sendToSubscribers;
            set => this.SetProperty(ref this.sendToSubscribers, value);
        }

        public bool CallRoutingRollover
        {
            get => this.callRoutingRollover;
            set => this.SetProperty(ref this.callRoutingRollover, value);
        }
        public int CalloutTarget
        {
            get => this.calloutTarget;
            set => this.SetProperty(ref this.calloutTarget, value);
        }

        public int CalloutWindow
        {
            get => this.calloutWindow;
            set => this.SetProperty(ref this.calloutWindow, value);
        }

        public int ScheduledReportIntervalSeconds
        {
            get => this.scheduledReportIntervalSeconds;
            set => this.SetProperty(ref this.scheduledReportIntervalSeconds, value);
        }

        /// <summary>
        /// Setting null clears the group; SetProperty sees null and a number as different values.
        /// </summary>
        public int? NotificationGroupId
        {
            get => this.notificationGroupId;
            set => this.SetProperty(ref this.notificationGroupId, value);
        }

        public bool SuppressWarningsForEmail
        {
            get => this.suppressWarningsForEmail;
            set => this.SetProperty(ref this.suppressWarningsForEmail, value);
        }

        public int EmailImportance
        {
            get => this.emailImportance;
            set => this.SetProperty(ref this.emailImportance, value);
        }

        public bool IdenticalDeviceSuppression
        {
            get => this.identicalDeviceSuppression;
            set => this.SetProperty(ref this.identicalDeviceSuppression, value);
        }

        public bool SignEmails
        {
            get => this.signEmails;
            set => this.SetProperty(ref this.signEmails, value);
        }

        public bool ExpeditedDelivery
        {
            get => this.expeditedDelivery;
            set => this.SetProperty(ref this.expeditedDelivery, value);
        }

        /// <summary>
        /// Returns the tri-state field unchanged, so readers must handle null as well as true and
        /// false.
        /// </summary>
        public bool? CanViewAllChildren
        {
            get => this.canViewAllChildren;
            set => this.SetProperty(ref this.canViewAllChildren, value);
        }

        public bool OverrideDefaultOnly
        {
            get => this.overrideDefaultOnly;
            set => this.SetProperty(ref this.overrideDefaultOnly, value);
        }
    }
}
