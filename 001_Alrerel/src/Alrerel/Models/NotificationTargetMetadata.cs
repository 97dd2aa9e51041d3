/*
 * Records per delivery target whether it supports follow-ups, recordings and response options,
 * plus a container listing such entries.
 */
namespace Alrerel.Models
{
    using System.Collections.Generic;

    public class NotificationTargetMetadata
    {
        public NotificationTargetMetadata()
        {
            // All three flags start true, so a new entry claims every capability until a caller
            // turns one off.
            this.SupportRecordings = true;
            this.SupportsFollowups = true;
            this.SupportsResponseOptions = true;
        }

        public NotificationGraphVerbiageTargets Target { get; set; }

        public bool SupportsFollowups { get; set; }

        public bool SupportRecordings { get; set; }

        public bool SupportsResponseOptions { get; set; }
    }

    public class NotificationTargetMetadataDefaults
    {

        public NotificationTargetMetadataDefaults()
        {
            this.Targets = new List<NotificationTargetMetadata>();
        }

        public List<NotificationTargetMetadata> Targets { get; set; }
    }
}
