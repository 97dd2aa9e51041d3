/*
 * Enums for notification graphs, response strategies, placeholders and send modes. Members without
 * explicit values number from zero in declaration order, so inserting or reordering members shifts
 * the numbers of the ones that follow.
 */
namespace Alrerel.Models
{
    public enum NotificationGraphVerbiageTargets
    {
        Default,
        Email,
        Fax,
        Phone,
        DesktopAlert,
        EmailHtml,
        PagerOneWay,
        PagerTwoWay,
        PhoneAnsweringMachine,
        Sms,
        Voicemail
    }

    public enum NotificationResponseStrategy
    {
        Broadcast,
        Callout,
        FirstResponse
    }

    public enum NotificationGraphNodeChoiceOptionType
    {
        /// <summary>
        /// Unknown is 0, so an unset field of this type reads as Unknown.
        /// </summary>
        Unknown,
        Generic,
        /// <summary>
        /// Callbridge is 2; NotificationResponseOptionType gives CallBridge the same number.
        /// </summary>
        Callbridge,
        Followup,
        RecipientNotAvailable
    }

    public enum NotificationFreeformType
    {
    }

    public enum NotificationGraphType
    {
    }

    public enum PlaceHolderType
    {
        TEXT,
        LONG_TEXT,
        OPTIONS,
        CHECKBOX,
        INSTRUCTIONS,
        RECIPIENTS,
        PHONE,
        EMAIL,
        TTS_VOICE
    }

    public enum SendType
    {
        /// <summary>
        /// Normal is 0 and is the value of any unset SendType.
        /// </summary>
        Normal,
        SendToMe,
        SendWithoutSaving
    }
}
