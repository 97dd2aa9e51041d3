/*
 * Holds an address both as one formatted line and as parts, with its coordinates; a copy
 * constructor duplicates another instance.
 */
namespace Alrerel.Models
{
    using Newtonsoft.Json;
    using System;

    public class PlaceDetails
    {
        public PlaceDetails()
        {
        }

        public PlaceDetails(PlaceDetails placeDetails)
        {
            // A null source raises ArgumentException before any property is read.
            if (placeDetails == null)
            {
                throw new ArgumentException();
            }

            // Copies all ten properties one by one, so a property added later must also be added
            // here, or copies will lose it.
            this.FullFormattedAddress = placeDetails.FullFormattedAddress;
            this.Number = placeDetails.Number;
            this.Street = placeDetails.Street;
            this.City = placeDetails.City;
            this.State = placeDetails.State;
            this.Zip = placeDetails.Zip;
            this.Province = placeDetails.Province;
            this.Country = placeDetails.Country;
            this.Longitude = placeDetails.Longitude;
            this.Latitude = placeDetails.Latitude;
        }

        public string FullFormattedAddress { get; set; }

        public string Number { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Province { get; set; }

        public string Country { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }
    }
}
