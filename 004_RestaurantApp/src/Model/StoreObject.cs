using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    /// <summary>
    /// A store with its entity, address, translation and child lists. Search replies give light
    /// stores (full false); GetStore loads the full one, with phones and images, from the API.
    /// </summary>
    public class StoreObject
    {
        [JsonIgnore]
        public Manager manager { get; set; }
        public bool full { get; set; }
        public Store store { get; set; }
        public Entity entity { get; set; }
        public Address address { get; set; }
        public EntityTranslation translation { get; set; }
        public List<StoreBusinessHour> StoreBusinessHour { get; set; }
        public List<CharacteristicOption> StoreCharacteristics { get; set; }
        public List<CharacteristicsFreeText> StoreCharacteristicsFreeText { get; set; }
        public List<StoreDeliveryProvider> DeliveryCosts { get; set; }
        public List<StorePhone> Phones { get; set; }
        public List<SectionContentImage> SectionContentImages { get; set; }
        public List<HappyHour> HappyHoursActive { get; set; }

        /// <summary>
        /// Open now by the business hours; null when the store has no hours loaded.
        /// </summary>
        public bool? isOpen
        {
            get
            {
                if (StoreBusinessHour == null)
                    return null;
                return isOpenOnDate(DateTime.Now);
            }
        }

        /// <summary>
        /// True when one of the business-hour windows covers date; false without hours.
        /// </summary>
        public bool isOpenOnDate(DateTime date)
        {
            if (StoreBusinessHour == null)
                return false;
            return Model.StoreBusinessHour.isOpen(StoreBusinessHour, date) != null;
        }

        /// <summary>
        /// Returns the cached store when it is already full and no update is forced; else loads the
        /// full store. A failed load returns the cached store, or null when there is none.
        /// </summary>
        public static StoreObject GetStore(Manager manager, long storeId, bool forceUpdate)
        {
            StoreObject cached;
            manager._STORES_.TryGetValue(storeId, out cached);
            if (cached != null && cached.full && !forceUpdate)
                return cached;

            var url = string.Format("api/query/GetStore?storeID={0}&languageID={1}", storeId, manager.CurrentLanguage.LanguageID);
            return Load(manager, url) ?? cached;
        }

        /// <summary>
        /// Loads the full store that a QR code (or external id) points to; null on failure.
        /// </summary>
        public static StoreObject GetStore(Manager manager, string qrCode, bool forceUpdate)
        {
            var url = string.Format("api/query/GetStore?qrCode={0}&languageID={1}", System.Net.WebUtility.UrlEncode(qrCode), manager.CurrentLanguage.LanguageID);
            return Load(manager, url);
        }

        private static StoreObject Load(Manager manager, string url)
        {
            try
            {
                var store = Utils.Deserialize<StoreObject>(manager.http.getRestResponse(url));
                if (store?.store == null)
                    return null;
                store.manager = manager;
                store.full = true;
                manager._STORES_[store.store.StoreID] = store;
                return store;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The store record: what the store offers and how it is set up.
    /// </summary>
    public class Store
    {
        public long StoreID { get; set; }
        public long EntityID { get; set; }
        public long BrandID { get; set; }
        public long? ShoppingId { get; set; }
        public bool Reservations { get; set; }
        public bool Payments { get; set; }
        public bool Orders { get; set; }
        public bool Delivery { get; set; }
        public bool OrderRestaurant { get; set; }
        public bool TakeAway { get; set; }
        public decimal? AverageRating { get; set; }
        public int TotalVotes { get; set; }
        public bool DigitalMenu { get; set; }
        public bool Shadows { get; set; }
        public bool PrivateShadows { get; set; }
        public bool RequestWithQRCode { get; set; }
        public bool OrdersStaging { get; set; }
        public bool HidePrices { get; set; }
        public bool HasDailyMenus { get; set; }
        public bool HasMenu { get; set; }
        public string BrandLogo { get; set; }
        public short? LoyaltySystem { get; set; }
        public string LoyaltyCardImage { get; set; }
        public string LoyaltyCardName { get; set; }
        public string WinRestEmployee { get; set; }
        public bool WinRestIntegration { get; set; }
        public string ExternalUsername { get; set; }
        public string ExternalPassword { get; set; }
        public int? TakeAwayAllowMinutes { get; set; }
        public string CultureInfo { get; set; }
        public bool? HideOrderNow { get; set; }
        public short? BillingSystem { get; set; }
        public long? DeliveryProductID { get; set; }
        public bool? Published { get; set; }
        public int? Position { get; set; }
        public int? MaxOccupancy { get; set; }
        public bool QueueManagement { get; set; }
        public bool WebSiteOrders { get; set; }
    }

    public class Entity
    {
        public long EntityID { get; set; }
        public int EntityTypeID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// Texts of an entity in the current language.
    /// </summary>
    public class EntityTranslation
    {
        public long EntityId { get; set; }
        public string Description { get; set; }
        public string BusinessHour { get; set; }
    }

    /// <summary>
    /// A characteristic option set on a store.
    /// </summary>
    public class CharacteristicOption
    {
        public int CharacteristicOptionId { get; set; }
        public string Name { get; set; }
        public long StoreId { get; set; }
    }

    /// <summary>
    /// A free-text characteristic of a store, e.g. a booking or menu link.
    /// </summary>
    public class CharacteristicsFreeText
    {
        public long StoreId { get; set; }
        public long CharacteristicId { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A store phone; PhoneTypeID 1 is a landline, 2 a mobile.
    /// </summary>
    public class StorePhone
    {
        public int PhoneTypeID { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class SectionContentImage
    {
        public string ImagePath { get; set; }
    }

    /// <summary>
    /// A product whose happy-hour price applies now.
    /// </summary>
    public class HappyHour
    {
        public long ProductID { get; set; }
    }
}
