using Newtonsoft.Json;
using System;

namespace RestaurantApp.Model
{
    /// <summary>
    /// The signed-in user's token as the platform API returns it; kept in the key chain under
    /// "appToken". exp is the expiry in seconds since 1970-01-01.
    /// </summary>
    public class UserLogin
    {
        /// <summary>
        /// Result of a registration; any other value is the ErrorCode the API answered with.
        /// </summary>
        public enum UserRegisterResult
        {
            OK = 0,
            ERROR = 1
        }

        public string access_token { get; set; }
        public double exp { get; set; }
        public long client_id { get; set; }
        public long user_id { get; set; }
        public string external_card_id { get; set; }
        public int preferedLanguageID { get; set; }
    }

    /// <summary>
    /// Token of a signed-in employee.
    /// </summary>
    public class UserLoginEmployee
    {
        public string access_token { get; set; }
    }

    /// <summary>
    /// Data of a new user, sent to the platform API and used to create the loyalty card.
    /// </summary>
    public class UserLoginRegister
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Sex { get; set; }
        public DateTime? Birthdate { get; set; }
        public string TaxID { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneCountryCode { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string LoyaltyCard { get; set; }
        public string LoyaltyCardToken { get; set; }
        public bool? AcceptMarketingCommunication { get; set; }
        public bool? AcceptPrivacyPolicy { get; set; }
        public bool? LinkEmailAccount { get; set; }
    }

    /// <summary>
    /// The signed-in user's profile on the platform API.
    /// </summary>
    public class UserProfile
    {
        public enum SexEnum
        {
            Male,
            Female
        }

        public string ExternalCardID { get; set; }
        public string Image { get; set; }
        public int PreferedLanguageID { get; set; }

        /// <summary>
        /// The profile as the JSON body of an update.
        /// </summary>
        public string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
