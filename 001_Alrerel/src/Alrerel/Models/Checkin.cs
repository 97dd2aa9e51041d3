/*
 * Location types for check-in and place lookup. A check-in can be made by address and coordinates
 * or by place id, and each form has an expiration. The file also holds a place-details record with
 * a coordinate pair and a duration choice that pairs a label with a day count.
 */
using System;

namespace Alrerel.Models
{
    public class CheckInByLatLng
    {
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public DateTime Expiration { get; set; }
    }

    public class CheckInByPlace
    {
        public string PlaceId { get; set; }
        public DateTime Expiration { get; set; }
    }

    public class GooglePlaceDetails
    {
        public GooglePlaceDetails()
        {
        }

        /// <summary>
        /// Copy constructor. The strings are shared, but Location is rebuilt as a new Coordinate,
        /// so changing the copy's latitude leaves the source alone; a null Location stays null. A
        /// null other throws NullReferenceException.
        /// </summary>
        public GooglePlaceDetails(GooglePlaceDetails other)
        {
            Id = other.Id;
            FormattedAddress = other.FormattedAddress;
            City = other.City;
            County = other.County;
            State = other.State;
            Country = other.Country;
            Location = other.Location == null ? null : new Coordinate { Latitude = other.Location.Latitude, Longitude = other.Location.Longitude };
        }

        public string Id { get; set; }
        public string FormattedAddress { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// A null Location means no coordinates; the copy constructor keeps that null instead of
        /// inventing a zero coordinate.
        /// </summary>
        public Coordinate Location { get; set; }
    }

    public class Coordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Duration
    {
        public string Text { get; set; }
        public DurationLength Length { get; set; }
    }

    // Values are days; Custom asks for a date.
    public enum DurationLength
    {
        Custom = 0,
        OneDay = 1,
        TwoDays = 2,
        ThreeDays = 3,
        FourDays = 4,
        FiveDays = 5,
        SixDays = 6,
        OneWeek = 7
    }
}
