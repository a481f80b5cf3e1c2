/*
 * Data contract for a stored address, with its entity, street, postal data, country and optional
 * coordinates, plus a computed GoogleMapPlaceAPI.Location.
 */
using System;
using System.Runtime.Serialization;


namespace RestaurantApp.Model
{
    [DataContract]
    public class Address : GenericObject
    {
        [DataMember]
        public long AddressID { get; set; }

        [DataMember]
        public long EntityID { get; set; }

        [DataMember]
        public string Street { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string ZipCode { get; set; }

        [DataMember]
        public string ZipCodeCity { get; set; }

        [DataMember]
        public decimal? Latitude { get; set; }

        [DataMember]
        public decimal? Longitude { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Int32 CountryID { get; set; }

        [DataMember]
        public string CountryIso { get; set; }

        /// <summary>
        /// Built fresh on each read and not a data member, so it is left out when the contract is
        /// serialized. Coordinates are copied only when both Latitude and Longitude are set;
        /// otherwise the new Location keeps its default values.
        /// </summary>
        public GoogleMapPlaceAPI.Location location
        {
            get
            {
                GoogleMapPlaceAPI.Location loc = new GoogleMapPlaceAPI.Location();
                if (this.Longitude != null && this.Latitude != null)
                {
                    loc.lat = (double)this.Latitude.Value;
                    loc.lng = (double)this.Longitude.Value;
                }
                return loc;
            }
        }

    }
}
