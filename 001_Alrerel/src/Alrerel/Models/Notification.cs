/*
 * Models for a notification template: permissions, options, graph, recipients, locales,
 * placeholders and device priorities, plus a short list form and a division tree. On Notification
 * only Title, Description and Division raise PropertyChanged, and on Division only Description
 * does, so changes to the other members won't refresh bindings. The four list properties start
 * empty rather than null, so a new instance can be enumerated without a null check unless a caller
 * later sets a list to null.
 */
using System.Collections.Generic;

namespace Alrerel.Models
{
    public class Notification : BaseModel
    {
        private string _title;
        private string _description;
        private Division _division;

        public string Id { get; set; }
        public bool CanView { get; set; }
        public bool CanEdit { get; set; }
        public bool CanInitiate { get; set; }
        public NotificationOptions Options { get; set; }
        public NotificationGraph Graph { get; set; }
        /// <summary>
        /// Starts empty; Count is 0 until recipients are added or a list is assigned.
        /// </summary>
        public List<Recipient> Recipients { get; set; } = new List<Recipient>();
        public List<NotificationLocale> Locales { get; set; } = new List<NotificationLocale>();
        public List<NotificationPlaceHolder> PlaceHolders { get; set; } = new List<NotificationPlaceHolder>();
        public List<DevicePriority> DevicePriorities { get; set; } = new List<DevicePriority>();

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public Division Division
        {
            get => _division;
            set => SetProperty(ref _division, value);
        }
    }

    public class LiteNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class Division : BaseModel
    {
        private string _description;

        public string Id { get; set; }
        public bool? Selectable { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Divisions form a tree through Children; a new division has an empty list, so a leaf has
        /// zero children rather than null.
        /// </summary>
        public List<Division> Children { get; set; } = new List<Division>();

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
    }

    public class NotificationLocale
    {
        public string Locale { get; set; }
        public string DisplayName { get; set; }
    }

    public class DevicePriority
    {
        public string Key { get; set; }
        public DevicePriorityMode Mode { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>
    /// Default, Off and Override take 0, 1 and 2 from their order, so reordering them changes the
    /// numbers stored for existing values.
    /// </summary>
    public enum DevicePriorityMode
    {
        Default,
        Off,
        Override
    }

    public class LookupItem
    {
    }

    public class CategoryLookupItem
    {
    }

    public class InitiationQuery
    {
    }
}
