/*
 * Models for preparing a notification to be sent. The details object bundles the notification, its
 * permissions, contact counts and the placeholders to fill. Each placeholder carries its name,
 * type, default, selectable options, extra recipients, entered value and validation state. All
 * placeholder properties except the two query ones route their setters through the base class's
 * SetProperty.
 */
#pragma warning disable SA1402 // File may only contain a single type
namespace Alrerel.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic; 

    public class NotificationInitiationDetails
    {
        public NotificationInitiationDetails()
        {
            // Starts with an empty list, so a fresh instance can take placeholders without a null
            // check.
            this.PlaceHolders = new List<NotificationPlaceHolder>();
        }

        public string[] Permissions { get; set; }

        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int RecipientsToBeContacted { get; set; }

        public int GroupsToBeContacted { get; set; }

        public Notification Notification { get; set; }

        public List<NotificationPlaceHolder> PlaceHolders { get; set; }

        public SendType SendType { get; set; }
        
        public bool FromEdit { get; set; }
    }

    public class NotificationPlaceHolder : BaseModel
    {
        private string name;
        private string defaultValue;
        private bool optional;
        private PlaceHolderType type;
        private List<NotificationPlaceHolderOption> options;
        private List<Recipient> additionalRecipients;
        /// <summary>
        /// Typed as object, so readers must cast it back to whatever was stored.
        /// </summary>
        private object _value;
        /// <summary>
        /// Nullable, giving three states: true, false, or null when no validity result has been
        /// set.
        /// </summary>
        private bool? isValid;

        public NotificationPlaceHolder()
        {
            // Both lists start empty and are assigned through the setters, so a new placeholder
            // never has null Options or AdditionalRecipients.
            this.Options = new List<NotificationPlaceHolderOption>();
            this.AdditionalRecipients = new List<Recipient>();
        }

        public string Name
        {
            get => this.name;
            set => this.SetProperty(ref this.name, value);
        } 

        public string DefaultValue
        {
            get => this.defaultValue;
            set => this.SetProperty(ref this.defaultValue, value);
        } 
        
        public bool Optional
        {
            get => this.optional;
            set => this.SetProperty(ref this.optional, value);
        } 
        
        public PlaceHolderType Type
        {
            get => this.type;
            set => this.SetProperty(ref this.type, value);
        }

        public List<NotificationPlaceHolderOption> Options
        {
            get => this.options;
            set => this.SetProperty(ref this.options, value);
        }

        public List<Recipient> AdditionalRecipients
        {
            get => this.additionalRecipients;
            set => this.SetProperty(ref this.additionalRecipients, value);
        }

        public object Value
        {
            get => this._value;
            set => this.SetProperty(ref this._value, value);
        }

        public bool? IsValid
        {
            get => this.isValid;
            set => this.SetProperty(ref this.isValid, value);
        }

        /// <summary>
        /// Plain auto-property, so unlike the members above, assigning it bypasses SetProperty.
        /// </summary>
        public InitiationQuery IntiationQuery { get; set; }

        /// <summary>
        /// Held as a raw Newtonsoft JObject, so this class does not check its shape.
        /// </summary>
        public JObject PreselectedInitiationRecipientQuery { get; set; }
    }

    /// <summary>
    /// Label and value for one selectable choice of a placeholder.
    /// </summary>
    public class NotificationPlaceHolderOption
    {
        public string Label { get; set; }

        public string Value { get; set; }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
