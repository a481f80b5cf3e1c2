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
        public long SectionID { get; set; }
        public string Name { get; set; }
        public long? SectionParentID { get; set; }
    }

    /// <summary>
    /// A session of the app on a device, sent to be kept for analytics.
    /// </summary>
    public class ApplicationAnalyticsSession
    {
        public string DeviceUID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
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
        public long BusinessDirectoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class BusinessDirectoryDepartment
    {
        public long BusinessDirectoryDepartmentId { get; set; }
        public long BusinessDirectoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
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

    /// <summary>
    /// A message of the chat about one thing, named by Tags and ExternalId; ClientID is the
    /// client who sent it (none for the store's own).
    /// </summary>
    public class ChatMessage
    {
        public long ChatMessageID { get; set; }
        public long? ClientID { get; set; }
        public string Tags { get; set; }
        public long ExternalId { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// An image a client submitted for a store.
    /// </summary>
    public class ClientStoreImage
    {
        public long ClientStoreImageID { get; set; }
        public long StoreID { get; set; }
        public string ImagePath { get; set; }
        public DateTime Date { get; set; }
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

    /// <summary>
    /// A queue of a store (e.g. tables, take-away) that hands out ticket numbers.
    /// </summary>
    public class QueueZone
    {
        public long QueueZoneID { get; set; }
        public long StoreID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A ticket taken in a queue; Position is its place among the tickets still waiting (0 once called).
    /// </summary>
    public class QueueTicket
    {
        public long QueueTicketID { get; set; }
        public long QueueZoneID { get; set; }
        public long StoreID { get; set; }
        public int Number { get; set; }
        public int? People { get; set; }
        public DateTime Date { get; set; }
        public int Position { get; set; }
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
