/*
 * Translates three enums to and from localized display text in Resources.Strings: delivery
 * targets, response strategies and response choice types. Each enum has three methods. One
 * switches on the enum value, one matches a string against the enum member names ignoring case,
 * and one maps display text back to the enum. The forward methods return null for anything
 * unmatched, while the reverse methods fall back to a fixed member, so unknown text silently
 * becomes a default rather than an error. As long as the resource texts differ from each other
 * ignoring case, a forward call followed by a reverse call returns the original value. The class
 * keeps no state.
 */
namespace Alrerel.Models
{
    using System;

    public class NotificationHelper
    {
        /// <summary>
        /// Only the eleven listed members have text. Any other value, such as an integer cast to
        /// the enum, yields null, so callers that display the result must handle null.
        /// </summary>
        public string HumanizeTargetType(NotificationGraphVerbiageTargets target)
        {
            switch (target)
            {
                case NotificationGraphVerbiageTargets.Default:
                    return Resources.Strings._default;
                case NotificationGraphVerbiageTargets.Email:
                    return Resources.Strings.email;
                case NotificationGraphVerbiageTargets.Fax:
                    return Resources.Strings.fax;
                case NotificationGraphVerbiageTargets.Phone:
                    return Resources.Strings.phone;
                case NotificationGraphVerbiageTargets.DesktopAlert:
                    return Resources.Strings.desktop_alert;
                case NotificationGraphVerbiageTargets.EmailHtml:
                    return Resources.Strings.email_html;
                case NotificationGraphVerbiageTargets.PagerOneWay:
                    return Resources.Strings.pager_one_way;
                case NotificationGraphVerbiageTargets.PagerTwoWay:
                    return Resources.Strings.pager_two_way;
                case NotificationGraphVerbiageTargets.PhoneAnsweringMachine:
                    return Resources.Strings.phone_answering_machine;
                case NotificationGraphVerbiageTargets.Sms:
                    return Resources.Strings.sms;
                case NotificationGraphVerbiageTargets.Voicemail:
                    return Resources.Strings.voicemail;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Matches the enum's member names, not the Description attributes VerbiageTargetHelper
        /// reads. So "sms" or "SMS" gives the Sms text, while a description that differs from its
        /// member name falls through to null. A null target throws NullReferenceException at the
        /// first Equals call.
        /// </summary>
        public string HumanizeTargetType(string target)
        {
            // Every check uses OrdinalIgnoreCase, so casing never matters and no culture rules
            // apply.
            if (target.Equals(NotificationGraphVerbiageTargets.Default.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings._default;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.Email.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.email;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.Fax.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.fax;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.Phone.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.phone;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.DesktopAlert.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.desktop_alert;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.EmailHtml.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.email_html;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.PagerOneWay.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.pager_one_way;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.PagerTwoWay.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.pager_two_way;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.PhoneAnsweringMachine.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.phone_answering_machine;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.Sms.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.sms;
            }

            if (target.Equals(NotificationGraphVerbiageTargets.Voicemail.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.voicemail;
            }

            // No member name matched; unlike ReverseTargetHumanization, there is no fallback value
            // here.
            return null;
        }

        /// <summary>
        /// Inverse of HumanizeTargetType. For example, HumanizeTargetType(Fax) returns
        /// Resources.Strings.fax, and passing that string here returns Fax. Null input throws at
        /// the first Equals.
        /// </summary>
        public NotificationGraphVerbiageTargets ReverseTargetHumanization(string target)
        {
            // Checks run top to bottom and the first match wins. Because each is a whole-string
            // equality, the order only decides the result if two resource texts are equal ignoring
            // case.
            if (target.Equals(Resources.Strings.desktop_alert, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.DesktopAlert;
            }

            if (target.Equals(Resources.Strings.email_html, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.EmailHtml;
            }

            if (target.Equals(Resources.Strings.pager_one_way, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.PagerOneWay;
            }

            if (target.Equals(Resources.Strings.pager_two_way, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.PagerTwoWay;
            }

            if (target.Equals(Resources.Strings.phone_answering_machine, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.PhoneAnsweringMachine;
            }

            if (target.Equals(Resources.Strings._default, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.Default;
            }

            if (target.Equals(Resources.Strings.email, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.Email;
            }

            if (target.Equals(Resources.Strings.fax, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.Fax;
            }

            if (target.Equals(Resources.Strings.phone, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.Phone;
            }

            if (target.Equals(Resources.Strings.sms, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.Sms;
            }

            if (target.Equals(Resources.Strings.voicemail, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphVerbiageTargets.Voicemail;
            }

            // Unrecognized text yields Default rather than null, so a caller cannot tell a real
            // Default selection from a failed match.
            return NotificationGraphVerbiageTargets.Default;
        }

        /// <summary>
        /// Covers only Broadcast, Callout and FirstResponse; any other value returns null.
        /// </summary>
        public string HumanizeResponseStrategy(NotificationResponseStrategy responseStrategy)
        {
            switch (responseStrategy)
            {
                case NotificationResponseStrategy.Broadcast:
                    return Resources.Strings.broadcast;
                case NotificationResponseStrategy.Callout:
                    return Resources.Strings.callout;
                case NotificationResponseStrategy.FirstResponse:
                    return Resources.Strings.first_response;
                default:
                    return null;
            }
        }

        /// <summary>
        /// String form of the method above. It matches the three member names ignoring case;
        /// anything else returns null, and null input throws.
        /// </summary>
        public string HumanizeResponseStrategy(string responseStrategy)
        {
            if (responseStrategy.Equals(NotificationResponseStrategy.Broadcast.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.broadcast;
            }

            if (responseStrategy.Equals(NotificationResponseStrategy.Callout.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.callout;
            }

            if (responseStrategy.Equals(NotificationResponseStrategy.FirstResponse.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.first_response;
            }

            return null;
        }

        /// <summary>
        /// Inverse of HumanizeResponseStrategy; for example, the callout display text returns
        /// Callout.
        /// </summary>
        public NotificationResponseStrategy ReverseResponseStrategyHumanization(string responseStrategy)
        {
            if (responseStrategy.Equals(Resources.Strings.broadcast, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationResponseStrategy.Broadcast;
            }

            if (responseStrategy.Equals(Resources.Strings.callout, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationResponseStrategy.Callout;
            }

            if (responseStrategy.Equals(Resources.Strings.first_response, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationResponseStrategy.FirstResponse;
            }

            // Unmatched text falls back to Broadcast, the same value NotificationOptions starts
            // with.
            return NotificationResponseStrategy.Broadcast;
        }

        /// <summary>
        /// Generic is shown with the "none" text rather than text of its own.
        /// ReverseResponseChoiceHumanization maps that text back to Generic, so the two must change
        /// together.
        /// </summary>
        public string HumanizeResponseChoice(NotificationGraphNodeChoiceOptionType responseChoice)
        {
            switch (responseChoice)
            {
                case NotificationGraphNodeChoiceOptionType.Generic:
                    return Resources.Strings.none;
                case NotificationGraphNodeChoiceOptionType.Callbridge:
                    return Resources.Strings.call_bridge;
                case NotificationGraphNodeChoiceOptionType.Followup:
                    return Resources.Strings.followup;
                case NotificationGraphNodeChoiceOptionType.RecipientNotAvailable:
                    return Resources.Strings.recipient_not_available;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Matches member names ignoring case; for example, "followup" gives the followup text.
        /// Unknown names return null, and null input throws.
        /// </summary>
        public string HumanizeResponseChoice(string responseChoice)
        {
            if (responseChoice.Equals(NotificationGraphNodeChoiceOptionType.Generic.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.none;
            }

            if (responseChoice.Equals(NotificationGraphNodeChoiceOptionType.Callbridge.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.call_bridge;
            }

            if (responseChoice.Equals(NotificationGraphNodeChoiceOptionType.Followup.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.followup;
            }

            if (responseChoice.Equals(NotificationGraphNodeChoiceOptionType.RecipientNotAvailable.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return Resources.Strings.recipient_not_available;
            }

            return null;
        }

        /// <summary>
        /// Inverse of HumanizeResponseChoice; display text is compared ignoring case and the first
        /// match wins.
        /// </summary>
        public NotificationGraphNodeChoiceOptionType ReverseResponseChoiceHumanization(string responseChoice)
        {
            if (responseChoice.Equals(Resources.Strings.none, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphNodeChoiceOptionType.Generic;
            }

            if (responseChoice.Equals(Resources.Strings.call_bridge, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphNodeChoiceOptionType.Callbridge;
            }

            if (responseChoice.Equals(Resources.Strings.followup, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphNodeChoiceOptionType.Followup;
            }

            if (responseChoice.Equals(Resources.Strings.recipient_not_available, StringComparison.OrdinalIgnoreCase))
            {
                return NotificationGraphNodeChoiceOptionType.RecipientNotAvailable;
            }

            // Unmatched text returns Generic, the same member the "none" text maps to, so the
            // caller cannot tell the two apart.
            return NotificationGraphNodeChoiceOptionType.Generic;
        }
    }
}
