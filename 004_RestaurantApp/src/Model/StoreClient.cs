/*
 * Plain data holder for a client record as the server sends it. There is no logic and no base
 * class, unlike several models beside it. Dates such as Birthdate, CreationDate and UpdateDate are
 * kept as strings, so any parsing is left to callers. ExternalCardID and Sex are typed as object
 * and hold whatever the deserializer produces. Many ids are nullable and may be absent.
 */
namespace RestaurantApp.Model
{
    public class StoreClient
    {
        public int ClientID { get; set; }
        public int EntityID { get; set; }
        public bool Published { get; set; }
        public object ExternalCardID { get; set; }
        public object Sex { get; set; }
        public string Birthdate { get; set; }
        public bool MarkedForDeletion { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public int? CountryID { get; set; }
        public string TaxID { get; set; }
        public string Username { get; set; }
        public int UserID { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public int? AddressCountryID { get; set; }
        public string ZipCode { get; set; }
        public string ZipCodeCity { get; set; }
        public string PhoneNumber { get; set; }
        public int? PhoneTypeID { get; set; }
        public int? PhoneCountryID { get; set; }
        public string EmailAddress { get; set; }
        public bool? Trusted { get; set; }
        public int? ApplicationID { get; set; }
        public int? PreferedLanguageID { get; set; }
        public string CreationDate { get; set; }
        public string CreationUser { get; set; }
        public string UpdateDate { get; set; }
        public string UpdateUser { get; set; }
        public long? AddressID { get; set; }
    }
}
