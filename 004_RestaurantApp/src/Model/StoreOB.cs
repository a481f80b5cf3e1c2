/*
 * Receives flat store rows from the server's query API and turns them into StoreObject instances
 * for the rest of the app. Each fetch method builds a query URL with the current language, awaits
 * manager.http and passes the StoreResult to Convert. Convert splits every row into store, entity,
 * address and translation parts, and attaches the side lists that match its StoreID. By default it
 * also writes the objects into manager._STORES_. The async fetch methods catch every exception and
 * return an empty result; GetEmployeeStores does not.
 */
using RestaurantApp.GoogleMapPlaceAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RestaurantApp.Model
{
    /// <summary>
    /// One flat row as returned by the query endpoints; Convert copies its fields into the parts of
    /// a StoreObject.
    /// </summary>
    public class StoreOB
    {
        public long StoreID { get; set; }
        public  long EntityID { get; set; }
        public  long BrandID { get; set; }
        public  long? ShoppingId { get; set; }
        public  bool Reservations { get; set; }
        public  bool Payments { get; set; }
        public  bool Orders { get; set; }
        public  bool Delivery { get; set; }
        public  bool OrderRestaurant { get; set; }
        public  bool TakeAway { get; set; }
        public  decimal? AverageRating { get; set; }
        public  int TotalVotes { get; set; }
        public  bool DigitalMenu { get; set; }
        public  bool Shadows { get; set; }
        public  bool PrivateShadows { get; set; }
        public  bool RequestWithQRCode { get; set; }
        public  bool OrdersStaging { get; set; }
        public  bool HidePrices { get; set; }
        public  bool HasDailyMenus { get; set; }
        public  bool HasMenu { get; set; }
        public  string BrandLogo { get; set; }
        public  short? LoyaltySystem { get; set; }
        public  string LoyaltyCardImage { get; set; }
        public  string LoyaltyCardName { get; set; }
        public  string WinRestEmployee { get; set; }
        public  string ExternalUsername { get; set; }
        public  string ExternalPassword { get; set; }
        public  int? TakeAwayAllowMinutes { get; set; }
        public  string CultureInfo { get; set; }
        public  bool? HideOrderNow { get; set; }
        public  short? BillingSystem { get; set; }
        public  long? DeliveryProductID { get; set; }
        
        /// <summary>
        /// Text copied into the translation part, separate from the StoreBusinessHour list that
        /// Convert attaches per store.
        /// </summary>
        public string BusinessHour { get; set; }
        
        public bool? Published { get; set; }
        public  int? Position { get; set; }
        public  int? MaxOccupancy { get; set; }
        public  bool QueueManagement { get; set; }
        public  bool WebSiteOrders { get; set; }
        public  int EntityTypeID { get; set; }
        public  string Name { get; set; }
        public  string Image { get; set; }
        public  string Url { get; set; }
        public  string Description { get; set; }
        public  long AddressID { get; set; }
        public  string Street { get; set; }
        public  string City { get; set; }
        public  string ZipCode { get; set; }
        public  string ZipCodeCity { get; set; }
        public  decimal? Latitude { get; set; }
        public  decimal? Longitude { get; set; }
        public  int CountryID { get; set; }
        public  string CountryIso { get; set; }

        /// <summary>
        /// Unpacks a StoreResult into the list overload. A null stores argument throws, and the
        /// callers' catch blocks turn that into an empty list.
        /// </summary>
        internal static List<StoreObject> Convert(Manager manager, StoreResult stores, bool cacheResult = true)
        {
            return StoreOB.Convert(manager, stores.Stores, stores.Characteristic, stores.DeliveryCosts, stores.BusinessHour, stores.CharacteristicStoreFreeText, cacheResult);
        }
        /// <summary>
        /// Matches each side list to stores by StoreID with a full scan per store, so cost grows
        /// with stores times entries. A side list passed as null leaves that property null; a list
        /// with no entries for a store gives an empty list. A null list of rows throws.
        /// </summary>
        internal static List<StoreObject> Convert(Manager manager, List<StoreOB> list, List<CharacteristicOption> characteristicOption = null, List<StoreDeliveryProvider> deliveryCosts = null, List<StoreBusinessHour> businessHour = null, List<CharacteristicsFreeText> characteristicsFreeTexts = null, bool cacheResult = true)
        {
            StoreObject cachedStore = null;
            // full = false marks these objects as not full, and the cache step below relies on
            // that flag.
            List<StoreObject> storeDB = list.Select(x => new StoreObject
            {
                manager = manager,
                full = false,
                store = new Store
                {
                    StoreID = x.StoreID,
                    AverageRating = x.AverageRating,
                    BrandID = x.BrandID,
                    Delivery = x.Delivery,
                    OrderRestaurant = x.OrderRestaurant,
                    DigitalMenu = x.DigitalMenu,
                    EntityID = x.EntityID,
                    Orders = x.Orders,
                    Payments = x.Payments,
                    PrivateShadows = x.PrivateShadows,
                    RequestWithQRCode = x.RequestWithQRCode,
                    Reservations = x.Reservations,
                    Shadows = x.Shadows,
                    ShoppingId = x.ShoppingId,
                    TakeAway = x.TakeAway,
                    TotalVotes = x.TotalVotes,
                    OrdersStaging = x.OrdersStaging,
                    HidePrices = x.HidePrices,
                    HasDailyMenus = x.HasDailyMenus,
                    HasMenu = x.HasMenu,
                    BrandLogo = x.BrandLogo,
                    LoyaltySystem = x.LoyaltySystem,
                    WinRestEmployee = x.WinRestEmployee,
                    ExternalUsername = x.ExternalUsername,
                    ExternalPassword = x.ExternalPassword,
                    TakeAwayAllowMinutes = x.TakeAwayAllowMinutes,
                    LoyaltyCardImage = x.LoyaltyCardImage,
                    LoyaltyCardName = x.LoyaltyCardName,
                    CultureInfo = x.CultureInfo,
                    HideOrderNow = x.HideOrderNow,
                    BillingSystem = x.BillingSystem,
                    DeliveryProductID = x.DeliveryProductID,
                    Published = x.Published,
                    Position = x.Position,
                    MaxOccupancy = x.MaxOccupancy,
                    QueueManagement = x.QueueManagement,
                    WebSiteOrders = x.WebSiteOrders
                },
                entity = new Entity
                {
                    EntityID = x.EntityID,
                    EntityTypeID = x.EntityTypeID,
                    Image = x.Image,
                    Name = x.Name,
                    Url = x.Url
                },
                address = new Address
                {
                    AddressID = x.AddressID,
                    City = x.City,
                    CountryID = x.CountryID,
                    CountryIso = x.CountryIso,
                    EntityID = x.EntityID,
                    Latitude = x.Latitude,
                    Longitude = x.Longitude,
                    Street = x.Street,
                    ZipCode = x.ZipCode,
                    ZipCodeCity = x.ZipCodeCity
                },
                translation = new EntityTranslation
                {
                    Description = x.Description,
                    EntityId = x.EntityID,
                    BusinessHour = x.BusinessHour
                },
                StoreCharacteristics = characteristicOption != null ? characteristicOption.Where(c => c.StoreId == x.StoreID).ToList() : null,
                DeliveryCosts = deliveryCosts != null ? deliveryCosts.Where(c => c.StoreID == x.StoreID).ToList() : null,
                StoreBusinessHour = businessHour != null ? businessHour.Where(c => c.StoreID == x.StoreID).ToList() : null,
                StoreCharacteristicsFreeText = characteristicsFreeTexts != null ? characteristicsFreeTexts.Where(c => c.StoreId == x.StoreID).ToList() : null
            }).ToList();
            // With cacheResult false the same objects are returned without touching
            // manager._STORES_.
            if (!cacheResult)
            {
                return storeDB;
            }
            foreach (var store in storeDB)
            {
                //add to cache
                try
                {
                    // An entry already cached is replaced only when it is not marked full, so a
                    // full store is kept rather than overwritten by one of these objects. Any
                    // exception while caching one store is swallowed, so the remaining stores are
                    // still cached and every converted object is still returned.
                    if (manager._STORES_.TryGetValue(store.store.StoreID, out cachedStore))
                    {
                        if (!cachedStore.full)
                        {
                            manager._STORES_[store.store.StoreID] = store;
                        }
                    }
                    else
                    {
                        manager._STORES_.Add(store.store.StoreID, store);
                    }
                }
                catch (Exception)
                { }
            }
            return storeDB;
        }
        /// <summary>
        /// Text search with an optional position. With currentLocation the URL carries curretnLat
        /// and curretnLon; without it those parameters are left out. content and filterLocation are
        /// URL-encoded, and isTakeAway is formatted as True or False. Any failure, including a null
        /// reply, returns an empty list.
        /// </summary>
        public  static async Task<List<StoreObject>> Get(Manager manager, string content, Location currentLocation, string filterLocation, int radius =  50, int top = 200, bool isTakeAway = false)
        {
            string url = "";
            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/SearchStores?curretnLat={0}&curretnLon={1}&filterName={2}&filterLocation={3}&radius={4}&top={5}&languageID={6}&isTakeAway={7}";
                    // Comma decimal separators in some cultures are replaced so the coordinates
                    // reach the server as e.g. "38.7".
                    url = string.Format(url, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), System.Net.WebUtility.UrlEncode(content), System.Net.WebUtility.UrlEncode(filterLocation), radius, top, manager.CurrentLanguage.LanguageID, isTakeAway);
                }else
                {
                    url = "api/query/SearchStores?filterName={0}&filterLocation={1}&radius={2}&top={3}&languageID={4}&isTakeAway={5}";
                    url = string.Format(url, System.Net.WebUtility.UrlEncode(content), System.Net.WebUtility.UrlEncode(filterLocation), radius, top, manager.CurrentLanguage.LanguageID, isTakeAway);
                }
                // The reply goes to Convert through the StoreResult overload, so all its side
                // lists are attached and the objects are cached.
                StoreResult result = await manager.http.GetRestResponseAsync<StoreResult>(url);
                return StoreOB.Convert(manager, result);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Uses the same URL scheme as Get, without isTakeAway, against the combined endpoint.
        /// </summary>
        public static async Task<StoresAndProducts> SearchStoresAndProducts(Manager manager, string content, Location currentLocation, string filterLocation,
            int radius = 50, int top = 200)
        {
            string url = "";
            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/SearchProductsAndStores?curretnLat={0}&curretnLon={1}&filterName={2}&filterLocation={3}&radius={4}&top={5}&languageID={6}";
                    url = string.Format(url, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), System.Net.WebUtility.UrlEncode(content), System.Net.WebUtility.UrlEncode(filterLocation), radius, top, manager.CurrentLanguage.LanguageID);
                }
                else
                {
                    url = "api/query/SearchProductsAndStores?filterName={0}&filterLocation={1}&radius={2}&top={3}&languageID={4}";
                    url = string.Format(url, System.Net.WebUtility.UrlEncode(content), System.Net.WebUtility.UrlEncode(filterLocation), radius, top, manager.CurrentLanguage.LanguageID);
                }
                StoresAndProducts storesAndProds = new StoresAndProducts();
                StoresAndProductsResult result = await manager.http.GetRestResponseAsync<StoresAndProductsResult>(url);
                // Only the store rows and the characteristic list are passed here, so
                // DeliveryCosts, StoreBusinessHour and StoreCharacteristicsFreeText stay null on
                // these stores.
                storesAndProds.Stores = StoreOB.Convert(manager, result.Stores.Stores, result.Stores.Characteristic);
                storesAndProds.Products =  SectionProductOb.Convert(manager,result.Products);
                return storesAndProds;
            }
            catch
            {
                // On failure both lists of the returned object are null, not empty.
                return new StoresAndProducts();
            }
        }
        /// <summary>
        /// Fetches from GetStoresWithShadow and adds the position only when one is known; failure
        /// gives an empty list.
        /// </summary>
        public static async Task<List<StoreObject>> GetStoresWithShadow(Manager manager, Location currentLocation)
        {
            string url = "";
            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/GetStoresWithShadow?curretnLat={0}&curretnLon={1}&languageID={2}";
                    url = string.Format(url, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), manager.CurrentLanguage.LanguageID);
                }
                else
                {
                    url = "api/query/GetStoresWithShadow?languageID={0}";
                    url = string.Format(url, manager.CurrentLanguage.LanguageID);
                }
                StoreResult result = await manager.http.GetRestResponseAsync<StoreResult>(url);
                return StoreOB.Convert(manager, result);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }
        /// <summary>
        /// Same pattern as GetStoresWithShadow, against GetNewStores.
        /// </summary>
        public static async Task<List<StoreObject>> GetNewStores(Manager manager, Location currentLocation)
        {
            string url = "";
            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/GetNewStores?curretnLat={0}&curretnLon={1}&languageID={2}";
                    url = string.Format(url, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), manager.CurrentLanguage.LanguageID);
                }
                else
                {
                    url = "api/query/GetNewStores?languageID={0}";
                    url = string.Format(url, manager.CurrentLanguage.LanguageID);
                }
                StoreResult result = await manager.http.GetRestResponseAsync<StoreResult>(url);
                return StoreOB.Convert(manager, result);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// The only fetch here that lets the caller skip caching; cacheResult is passed through to
        /// Convert.
        /// </summary>
        public static async Task<List<StoreObject>> GetAllStores(Manager manager, bool cacheResult = true)
        {
            string url = "";
            try
            {
                {
                    url = "api/query/GetAllStores?languageID={0}";
                    url = string.Format(url, manager.CurrentLanguage.LanguageID);
                }
                StoreResult result = await manager.http.GetRestResponseAsync<StoreResult>(url);
                // Binds to the StoreResult overload, so this bool is cacheResult.
                return StoreOB.Convert(manager, result, cacheResult);
            }
            catch (Exception)
            {
                return new List<StoreObject>();
            }
        }
        /// <summary>
        /// Stores for the given shoppingId in the current language; failure gives an empty list.
        /// </summary>
        public static async Task<List<StoreObject>> GetStoresShopping(Manager manager, long shoppingId)
        {
            try
            {
                string url = "api/query/GetStoresShopping?shoppingId={0}&languageID={1}";
                url = string.Format(url, shoppingId, manager.CurrentLanguage.LanguageID);
                StoreResult result = await manager.http.GetRestResponseAsync<StoreResult>(url);
                return StoreOB.Convert(manager, result);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// postalCode and locality are URL-encoded, while region is appended as given and defaults
        /// to pt. A failure falls through the empty catch to the empty list at the end.
        /// </summary>
        public static async Task<List<StoreObject>> SearchDelivery(Manager manager, string postalCode, string region = "pt", string locality = null)
        {
            try
            {
                string url = "api/query/SearchDelivery?postalCode=" + System.Net.WebUtility.UrlEncode(postalCode);
                url += "&languageID=" + manager.CurrentLanguage.LanguageID;
                url += "&region=" + region;
                // locality is sent only when it holds non-blank text.
                if (!string.IsNullOrWhiteSpace(locality))
                {
                    url += "&locality=" + System.Net.WebUtility.UrlEncode(locality);
                }
                StoreResult result = await manager.http.GetRestResponseAsync<StoreResult>(url);
                return StoreOB.Convert(manager, result);
            }
            catch
            { }
            return new List<StoreObject>();
        }

        /// <summary>
        /// Synchronous, and the only method here without a catch, so network or deserialization
        /// errors reach the caller. Returns null, not an empty list, when no employee is logged in.
        /// </summary>
        public static List<StoreObject> GetEmployeeStores(Manager manager)
        {
            if (manager.userLoginEmployee == null)
            {
                return null;
            }
            string url = "api/employee/GetStores";
            // This endpoint yields bare StoreOB rows, so no side lists are attached. If
            // Utils.Deserialize yields null, Convert throws.
            List<StoreOB> result = Utils.Deserialize<List<StoreOB>>(manager.http.getRestResponse(url));
            return StoreOB.Convert(manager, result);
        }
    }
}
