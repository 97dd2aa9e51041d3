/*
 * Lookout models: the lookout itself, a create request that sends addresses as bare coordinates
 * plus a photo count, a paging query and a shared in-memory cache. Lookout derives from BaseModel,
 * but only LookoutAddressDetail raises PropertyChanged; changes to the other properties don't
 * notify bindings.
 */
using System;
using System.Collections.Generic;

namespace Alrerel.Models
{
    public class Lookout : BaseModel
    {
        private string _lookoutAddressDetail;

        public Lookout()
        {
        }

        /// <summary>
        /// Copy constructor. It builds new PlaceDetails from each address and new lists from both
        /// photo lists, so adding a photo to the copy leaves the source's list unchanged. A null
        /// source address or list stays null, and this overrides ThumbnailPhotos' empty-list
        /// default.
        /// </summary>
        public Lookout(Lookout other)
        {
            Id = other.Id;
            Title = other.Title;
            Details = other.Details;
            LookoutAddressDetail = other.LookoutAddressDetail;
            LookoutAddress = other.LookoutAddress == null ? null : new PlaceDetails(other.LookoutAddress);
            SenderAddress = other.SenderAddress == null ? null : new PlaceDetails(other.SenderAddress);
            Photos = other.Photos == null ? null : new List<string>(other.Photos);
            ThumbnailPhotos = other.ThumbnailPhotos == null ? null : new List<string>(other.ThumbnailPhotos);
            CreatedTime = other.CreatedTime;
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public PlaceDetails LookoutAddress { get; set; }
        public PlaceDetails SenderAddress { get; set; }
        public List<string> Photos { get; set; }
        /// <summary>
        /// Starts as an empty list, unlike Photos, which starts null, so code reading a fresh
        /// Lookout must still null-check Photos.
        /// </summary>
        public List<string> ThumbnailPhotos { get; set; } = new List<string>();
        public DateTime CreatedTime { get; set; }

        public string LookoutAddressDetail
        {
            get => _lookoutAddressDetail;
            set => SetProperty(ref _lookoutAddressDetail, value);
        }
    }

    public class LookoutCreatingRequest
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public string LookoutAddressDetail { get; set; }
        public AddressRequest LookoutAddress { get; set; }
        public AddressRequest SenderAddress { get; set; }
        public int NumberOfPhotos { get; set; }
    }

    public class LookoutQuery
    {
        public string SenderId { get; set; }
        public long? Offset { get; set; }
        public int? MaximumNumber { get; set; }
    }

    public class AddressRequest
    {
        /// <summary>
        /// Both coordinates are nullable, so a request can leave an address's latitude and
        /// longitude unset instead of sending zero.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    // Client-side cache of the lookouts already fetched.
    public class Data
    {
        /// <summary>
        /// One instance, created when the type is first used and shared by every caller; Lookouts
        /// has no setter, so the PagedList reference itself can't be replaced.
        /// </summary>
        public static Data Current { get; } = new Data();

        public PagedList<Lookout> Lookouts { get; } = new PagedList<Lookout>();
    }
}
