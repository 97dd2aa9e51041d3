/*
 * Describes a notification graph. Each node holds localized verbiage per delivery target and a
 * list of choice options. An option may point to a follow-up node, and a node may also point to a
 * free-form follow-up node, so the structure can nest to any depth. VerbiageTargetHelper builds a
 * case-insensitive lookup once, in its static constructor. The lookup maps each target's
 * Description attribute text, or its member name when there is none, to the enum value.
 */
namespace Alrerel.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;

    internal static class VerbiageTargetHelper
    {
        /// <summary>
        /// Keys compare ignoring case, so "sms" and "SMS" find the same target. The field is public
        /// and writable, so anything put into it later is seen by every reader.
        /// </summary>
        public static Dictionary<string, NotificationGraphVerbiageTargets> Targets = new Dictionary<string, NotificationGraphVerbiageTargets>(System.StringComparer.OrdinalIgnoreCase);

        static VerbiageTargetHelper()
        {
            var values = System.Enum.GetValues(typeof(NotificationGraphVerbiageTargets));
            foreach (NotificationGraphVerbiageTargets target in values)
            {
                // Assigning through the indexer rather than Add means two members sharing a
                // description keep only the later one instead of throwing.
                Targets[Description<NotificationGraphVerbiageTargets>(target)] = target;
            }
        }

        /// <summary>
        /// Finds the enum field by the value's name. Every value passed here comes from
        /// Enum.GetValues, so that field exists.
        /// </summary>
        static string Description<T>(this T source)
        {
            FieldInfo fi = source.GetType().GetField(source.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute),
                false);

            if (attributes != null &&
                attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }
    }


    public class NotificationGraphVerbiage : BaseModel
    {
        private string _text;

        public string Locale { get; set; }

        public NotificationGraphVerbiageTargets Target { get; set; }

        public string Text
        {
            get => this._text;
            // Only Text goes through SetProperty; the other verbiage properties are plain
            // auto-properties.
            set => this.SetProperty(ref this._text, value);
        }

        public int? VoiceFileId { get; set; }

        public bool HasVoiceFile { get;set; }
    }

    public class NotificationGraphNode
    {
        public NotificationGraphNode()
        {
            this.Verbiage = new List<NotificationGraphVerbiage>();
            this.Options = new List<NotificationGraphNodeChoiceOption>();
        }

        public NotificationGraphNode FreeformFollowupNode { get; set; }

        public NotificationFreeformType FreeformType { get; set; }

        public NotificationGraphType Type { get; set; }

        public List<NotificationGraphVerbiage> Verbiage { get; set; }

        public List<NotificationGraphNodeChoiceOption> Options { get; set; }
    }

    public class NotificationGraphNodeChoiceOption
    {
        public NotificationGraphNodeChoiceOption()
        {
            this.Verbiage = new List<NotificationGraphVerbiage>();
        }

        public NotificationGraphNodeChoiceOptionType Type { get; set; }

        
        public string Callbridge { get; set; }
        public NotificationGraphNode FollowupNode { get; set; }

        public List<NotificationGraphVerbiage> Verbiage { get; set; }
        public bool? Success { get; set; }
        public bool OptionEdited { get; set; }
    }
}
