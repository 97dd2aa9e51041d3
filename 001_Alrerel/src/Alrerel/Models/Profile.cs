/*
 * User profile with identity, environment, locale, enabled features and current check-in.
 * Initials, HasFeature and IsCheckedIn derive display and state values from that data. Only
 * FullName, Organization and Position raise change notifications, so bound views don't update when
 * the other members change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alrerel.Models
{
    public class Profile : BaseModel
    {
        private string _fullName;
        private string _organization;
        private string _position;

        public string Id { get; set; }
        public string FirstName { get; set; }
        public string Environment { get; set; }
        public string CustomEnvironment { get; set; }
        public string Locale { get; set; }
        public List<Feature> Features { get; set; }

        // Where the user is checked in; null when checked out.
        public CheckinAddress Checkin { get; set; }

        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }

        public string Organization
        {
            get => _organization;
            set => SetProperty(ref _organization, value);
        }

        public string Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        /// <summary>
        /// Takes the first letter of at most two space-separated words and upper-cases it; runs of
        /// spaces make no empty words. FullName is used over FirstName even when it is empty, and
        /// with neither the result is an empty string. Example: "ada  lovelace king" gives "AL".
        /// </summary>
        public string Initials => string.Concat((FullName ?? FirstName ?? "")
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(w => char.ToUpperInvariant(w[0])));

        /// <summary>
        /// Null Features gives false, because a null Contains result compared with true is false.
        /// </summary>
        public bool HasFeature(Feature feature) => Features?.Contains(feature) == true;

        /// <summary>
        /// Checked in when a check-in exists and either has no expiration or its expiration,
        /// converted to UTC, is still ahead. ToUniversalTime treats a time of Unspecified kind as
        /// local.
        /// </summary>
        public bool IsCheckedIn() => Checkin != null
            && (Checkin.Expiration == null || Checkin.Expiration.Value.ToUniversalTime() > DateTime.UtcNow);

        public CheckinAddress GetCheckinAddress() => Checkin;
    }

    public class CheckinAddress
    {
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public DateTime? Expiration { get; set; }
    }

    public enum Feature
    {
        Checkin,
        Reports,
        Notifications,
        Lookout,
        SOS
    }
}
