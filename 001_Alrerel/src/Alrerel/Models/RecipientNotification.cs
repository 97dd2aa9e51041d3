/*
 * Models for notifications a recipient has received and their answers. The short form carries
 * preformatted strings for list rows, and the full form carries the message, response options and
 * chosen responses keyed by string. An option can have a followup holding more options or a
 * free-form entry, and a free-form entry can have its own followup, so responses nest to any
 * depth. Title, Message, Initiator, InitiatorInitials and an option's Selected raise
 * PropertyChanged; the other members don't.
 */
using System;
using System.Collections.Generic;

namespace Alrerel.Models
{
    public class LiteRecipientNotification
    {
        public string Id { get; set; }
        public string RecipientId { get; set; }
        public string Title { get; set; }
        public string Initiator { get; set; }
        public string InitiatorInitials { get; set; }
        public string InitiatorColor { get; set; }
        public string Grouping { get; set; }
        public DateTime SentOn { get; set; }
        public string SendOnFormatted { get; set; }
        public bool Responded { get; set; }
        public string RespondedText { get; set; }
    }

    public class RecipientNotification : BaseModel
    {
        private string _title;
        private string _message;
        private string _initiator;
        private string _initiatorInitials;

        public string Id { get; set; }
        public string RecipientId { get; set; }
        public string InitiatorColor { get; set; }
        /// <summary>
        /// Not nullable, so an unset time reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime SentOn { get; set; }
        public bool Responded { get; set; }
        public bool Closed { get; set; }
        public OrganizationContext Context { get; set; }
        /// <summary>
        /// Options starts null, while Responses below starts as an empty dictionary.
        /// </summary>
        public List<NotficationResponseOption> Options { get; set; }
        public Dictionary<string, NotificationChosenResponse> Responses { get; set; } = new Dictionary<string, NotificationChosenResponse>();

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string Initiator
        {
            get => _initiator;
            set => SetProperty(ref _initiator, value);
        }

        public string InitiatorInitials
        {
            get => _initiatorInitials;
            set => SetProperty(ref _initiatorInitials, value);
        }
    }

    public class NotficationResponseOption : BaseModel
    {
        private bool _selected;

        public int Index { get; set; }
        public string Text { get; set; }
        public NotificationResponseOptionType OptionType { get; set; }
        public string Data { get; set; }
        public string OptionHistoryId { get; set; }
        public NotificationResponseFollowup Followup { get; set; }
        /// <summary>
        /// Also not nullable: an option that was never answered carries DateTime.MinValue.
        /// </summary>
        public DateTime RespondedOn { get; set; }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }

    public class NotificationResponseFollowup
    {
        public string Text { get; set; }
        /// <summary>
        /// Each followup can hold options that have followups of their own, so code walking these
        /// must handle any depth and null at each level.
        /// </summary>
        public List<NotficationResponseOption> Options { get; set; }
        public NotificationResponseFreeForm FreeForm { get; set; }
    }

    public class NotificationResponseFreeForm
    {
        /// <summary>
        /// An unset free-form type reads as Text, its zero member.
        /// </summary>
        public NotificationFreeFormType FreeFormType { get; set; }
        public string OptionHistoryId { get; set; }
        public NotificationResponseFollowup Followup { get; set; }
    }

    // Numbered like NotificationGraphNodeChoiceOptionType, so that a missing type is not a call bridge.
    public enum NotificationResponseOptionType
    {
        CallBridge = 2
    }

    public enum NotificationFreeFormType
    {
        Text,
        PhoneNumber,
        Time
    }
}
