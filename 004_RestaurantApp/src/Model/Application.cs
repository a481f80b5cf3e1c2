using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    // Replies of the platform API that are handed to the caller as they come; the library itself
    // reads none or few of their fields.

    public class Application
    {
        public long ApplicationID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The application sections, loaded once per Manager.
    /// </summary>
    public class ApplicationObject
    {
        public List<ApplicationSection> applicationSections { get; set; }
    }

    public class ApplicationSection
    {
        public long? SectionParentID { get; set; }
    }

    public class ApplicationAnalyticsSession
    {
    }

    public class ConfigurationValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CompanyObject
    {
        public long CompanyID { get; set; }
        public string Name { get; set; }
    }

    public class ShoppingObject
    {
        public long ShoppingId { get; set; }
        public string Name { get; set; }
    }

    public class Brand
    {
        public long BrandID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
    }

    public class BusinessDirectory
    {
    }

    public class BusinessDirectoryDepartment
    {
    }

    /// <summary>
    /// A message shown for a staging status, set for a store, a brand or for all.
    /// </summary>
    public class StagingConfigNotification
    {
        public long StagingStatusId { get; set; }
        public long? StoreID { get; set; }
        public long? BrandID { get; set; }
        public string Text { get; set; }
    }

    public class ChatMessage
    {
    }

    public class ClientStoreImage
    {
    }

    /// <summary>
    /// A content page of the platform; StoreID is set on the pages that belong to a store.
    /// </summary>
    public class CmsBooking
    {
        public long CmsID { get; set; }
        public long? StoreID { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }

    public class QueueZone
    {
    }

    public class QueueTicket
    {
    }

    public class Language
    {
        public int LanguageID { get; set; }
        public string LanguageName { get; set; }
        public string Locale { get; set; }

        /// <summary>
        /// The languages the platform offers; null on failure.
        /// </summary>
        public static List<Language> GetLanguages(Manager manager)
        {
            try
            {
                return Utils.Deserialize<List<Language>>(manager.http.getRestResponse("api/query/GetLanguages"));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A message sent to the signed-in user.
    /// </summary>
    public class InboxMessage
    {
        public long InboxMessageID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// The signed-in user's messages in the current language; null on failure.
        /// </summary>
        public static List<InboxMessage> GetInboxMessages(Manager manager)
        {
            try
            {
                var url = "api/client/GetInboxMessages?languageID=" + manager.CurrentLanguage.LanguageID;
                return Utils.Deserialize<List<InboxMessage>>(manager.http.getRestResponse(url));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A kiosk with the configuration it was given at login.
    /// </summary>
    public class Kiosk
    {
        public long? KioskID { get; set; }
        public string AccessToken { get; set; }
        public JObject Configuration { get; set; }
        public List<long> TakeAwayFeeProductIds { get; set; }
        public List<long> RestaurantFeeProductIds { get; set; }
        public List<long> BagFeeProductIds { get; set; }
        public List<ProductsTemplate> ProductsTemplates { get; set; }
        public JToken MediaSchedules { get; set; }
        public JToken KioskSuggestionFamily { get; set; }
        public bool ConfigShowUnavailableProducts { get; set; }
    }

    /// <summary>
    /// Reply of the kiosk login; KioskLogin copies it onto the Kiosk.
    /// </summary>
    public class KioskResponse
    {
        public Kiosk Kiosk { get; set; }
        public string AccessToken { get; set; }
        public JObject KioskConfiguration { get; set; }
        public List<long> TakeAwayFeeProductIds { get; set; }
        public List<long> RestaurantFeeProductIds { get; set; }
        public List<long> BagFeeProductIds { get; set; }
        public List<ProductsTemplate> Products_Templates { get; set; }
        public JToken Media_Schedules { get; set; }
        public JToken KioskSuggestionFamily { get; set; }
        public bool ConfigShowUnavailableProducts { get; set; }
    }
}
