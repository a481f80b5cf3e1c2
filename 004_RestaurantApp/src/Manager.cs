/*
 * Serves as the app's single entry point to the restaurant platform. One instance holds the HTTP
 * client, the signed-in user, the chosen language, the cart and per-store dictionaries of stores,
 * products, families and exclusions. Most public methods either call a REST endpoint through http
 * and deserialize the reply, or read and filter these dictionaries. Every login path (client,
 * social, loyalty, employee, kiosk) puts its bearer token on the same http instance through
 * http.Reset, and client sessions persist in the keychain, where UpdateUser reads, renews and
 * restores them. Product screens are built in layers: GetProducts loads a store,
 * GetFiterExclusionsProducts removes excluded items, and GetProductAndFamiliesTree groups the rest
 * into families, adding synthetic daily-menu and group families. Payment methods share Pay,
 * ParseOrderResponse and GetPaymentConfirmation, while two websocket connections push store and
 * kiosk-configuration changes that refresh caches or raise events.
 */
using KeyChain.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.GoogleMapPlaceAPI;
using RestaurantApp.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Websockets;


namespace RestaurantApp
{

    /// <summary>
    /// State is split between the in-memory dictionaries and properties here and keychain entries
    /// (app token, device data, saved cards, accumulator token), which persist across instances. A
    /// freshly constructed Manager therefore picks up a saved login the first time UpdateUser or
    /// the user getter runs.
    /// </summary>
    public class Manager
    {
        public const short TermsAndConditionsVersionCurrent = 1;

        /// <summary>
        /// Chooses which template rule GetFiterExclusionsProducts applies. The integer value is
        /// passed as templateFilterType, and 0, which matches no member, skips template filtering
        /// altogether.
        /// </summary>
        public enum ProductTemplateFilter
        {
            Products = 1,
            ProductsMenu = 2,
            Suggestion = 3
        }

        /// <summary>
        /// UserLoginSocial sends this as its integer value in the "mode" form field.
        /// </summary>
        public enum LoginMode
        {
            Facebook = 1,
            Google = 2,
            Apple = 3
        }

        /// <summary>
        /// Raised by the store-update websocket handler after a store has been refetched. It is
        /// raised with a null sender and EventArgs.Empty, just before the refreshed store replaces
        /// the cached entry.
        /// </summary>
        public event EventHandler<EventArgs> StoreChanged;
        /// <summary>
        /// Set by EmployeeLogin. Its token is saved under the same "appToken" keychain key as a
        /// client login, so an employee login and a client login overwrite each other.
        /// </summary>
        internal UserLoginEmployee userLoginEmployee { get; set; }
        /// <summary>
        /// The constructor replaces this default only when it is given a non-empty address, and
        /// TestVersion inspects this string.
        /// </summary>
        internal string baseAddress { get; set; } = "https://dev-api.restaurant-platform.example/";
        internal Dictionary<string, JObject> cacheJson { get; set; } = new Dictionary<string, JObject>();
        /// <summary>
        /// Root of both websocket connections. The store-update socket appends "/UpdateData" and
        /// the kiosk socket appends "/UpdateKioskConfiguration".
        /// </summary>
        private string urlSocket { get; set; } = "wss://sockets.restaurant-platform.example:8877";

        private string apiKey { get; set; }
        private string apiSecret { get; set; }

        internal string QRCode { get; set; }
        /// <summary>
        /// When false, GetInit skips the bootstrap request and fills baseData with the language
        /// list only.
        /// </summary>
        private readonly bool LoadInit = true;
        private IWebSocketConnection connection;
        private Object lockStores { get; set; } = new Object();
        internal List<CharacteristicOption> storeCharacteristicsCache { get; set; }
        internal List<RestaurantApp.Model.StagingConfigNotification> StagingConfigNotifications { get; set; }
        /// <summary>
        /// Favorite stores keyed by user_id. GetFavoriteStores fills it, and both login and logout
        /// clear it.
        /// </summary>
        internal Dictionary<long, List<StoreObject>> _favorites { get; set; }
        /// <summary>
        /// Products per store ID. GetProductWithBarcode and GetAllImageUrls read this dictionary
        /// directly instead of calling GetProducts.
        /// </summary>
        public Dictionary<long, List<SectionProductObject>> _PRODUCTS_ { get; set; } = new Dictionary<long, List<SectionProductObject>>();
        private List<Language> languages;
        private List<ApplicationSection> applicationSections;
        /// <summary>
        /// Generic cache keyed by table name. ClearCache(string) removes one entry, and the
        /// constructor replaces the whole dictionary.
        /// </summary>
        internal Dictionary<string, IEnumerable> cache { get; set; } = new Dictionary<string, IEnumerable>();

        /// <summary>
        /// Stores keyed by StoreID. The websocket handler acts only on stores already present here,
        /// and GetStoreFromCache reads it without any request.
        /// </summary>
        internal Dictionary<long, StoreObject> _STORES_ { get; set; } = new Dictionary<long, StoreObject>();

        internal Dictionary<long, Menus> _MENUS_ { get; set; } = new Dictionary<long, Menus>();

        /// <summary>
        /// Every family of a store, including the synthetic daily-menu family once
        /// GetProductAndFamiliesTree has appended it. Callers index it right after GetProducts, so
        /// a missing store key surfaces as an exception in those callers.
        /// </summary>
        internal Dictionary<long, List<SectionProductFamilyObject>> _PRODUCT_ALL_FAMILY_ { get; set; } = new Dictionary<long, List<SectionProductFamilyObject>>();

        internal Dictionary<long, List<SectionProductSuggestion>> _PRODUCT_SUGGESTION_ { get; set; } =
            new Dictionary<long, List<SectionProductSuggestion>>();

        internal Dictionary<long, List<SectionProductIngredient>> _PRODUCT_INGREDIENT_ { get; set; } = new Dictionary<long, List<SectionProductIngredient>>();
        /// <summary>
        /// Per-store exclusions used by GetFiterExclusionsProducts. The first dictionary excludes
        /// products by delivery type and the second by day of week.
        /// </summary>
        internal Dictionary<long, List<SectionProductDeliveryExclusion>> _PRODUCT_EXCLUSION_DELIVERY_ { get; set; } = new Dictionary<long, List<SectionProductDeliveryExclusion>>();
        internal Dictionary<long, List<SectionProductDayExclusion>> _PRODUCT_EXCLUSION_DAY_ { get; set; } = new Dictionary<long, List<SectionProductDayExclusion>>();
        internal Dictionary<long, List<Advertising>> _ADVERTISING_ { get; set; } = new Dictionary<long, List<Advertising>>();
        internal Dictionary<long, List<SectionProductCharacteristic>> _PRODUCT_CHARATERISTIC { get; set; } = new Dictionary<long, List<SectionProductCharacteristic>>();
        internal Dictionary<long, List<SectionProductUpgrade>> _PRODUCT_UPGRADE { get; set; } = new Dictionary<long, List<SectionProductUpgrade>>();
        /// <summary>
        /// Filled by SetSearchableProducts. GetSearchableProducts returns an empty list while a
        /// store has no entry.
        /// </summary>
        internal Dictionary<long, List<SectionProductObject>> _PRODUCT_SEARCHABLE { get; set; } = new Dictionary<long, List<SectionProductObject>>();

        internal Dictionary<long, ProductsTemplate> _PRODUCT_TEMPLATES { get; set; } = new Dictionary<long, ProductsTemplate>();

        /// <summary>
        /// GetProductAndFamiliesTree reads this for the store, turning each product group into its
        /// own synthetic family.
        /// </summary>
        internal Dictionary<long, RestaurantApp.Model.ProductGroup> _PRODUCT_GROUPS { get; set; } = new Dictionary<long, RestaurantApp.Model.ProductGroup>();

        /// <summary>
        /// When null or empty, GetFiterExclusionsProducts skips template filtering entirely,
        /// whatever templateFilterType asks for.
        /// </summary>
        public IEnumerable<SectionProductsTemplate> UsedProductTemplates { get; set; }

        /// <summary>
        /// Source list for GetStoreHighlightsProducts. Each entry is matched to a store either by
        /// store ID or by the store's brand.
        /// </summary>
        public IEnumerable<SectionProductHighlight> ProductsHighlights { get; set; }

        /// <summary>
        /// Chosen quantity per prize code. AddToLoyaltyPrizesSelect overwrites it and
        /// GetLoyaltyPrizesSelect reads it.
        /// </summary>
        public Dictionary<long, int> LoyaltyPrizesSelect { get; set; }

        public string path { get; set; }
        public long tics { get; set; }

        /// <summary>
        /// Global switch: when true, every GetFiterExclusionsProducts pass drops unavailable
        /// products, as if filterAvailable had been passed.
        /// </summary>
        public bool ApplyProductFilterOnlyAvailabled { get; set; }

        HTTPUtils _http;

        public HTTPUtils http
        {
            get { return _http; }
            set { _http = value; }
        }

        public string ApiURL { get { return this.baseAddress; } }

        /// <summary>
        /// Null unless the constructor received loyalty unity, app token and company code.
        /// ValidateNewUserName, ChangeUserName and the loyalty branch of the model-based
        /// UserRegister dereference it, so they need a loyalty-configured instance.
        /// </summary>
        public Loyalty LoyaltyManager { get; private set; }

        internal string DeviceUID { get; set; }
        public GoogleMapPlaceAPI.Location CurrentLocation { get; set; }
        public Language language { get; set; }
        internal UserLogin _user { get; set; }
        /// <summary>
        /// Bootstrap result of GetInit. GetStoresWithShadow and GetNewStores return its lists
        /// instead of querying stores again.
        /// </summary>
        public BaseData baseData { get; set; }

        /// <summary>
        /// Resolves lazily, first from the logged user's preferred language and then from ID 1.
        /// Because each SetLanguage call runs GetInit synchronously, the first read can block on
        /// the network.
        /// </summary>
        public Language CurrentLanguage
        {
            get
            {
                try
                {
                    if (language == null)
                    {
                        if (this.user != null)
                        {
                            SetLanguage(user.preferedLanguageID);
                        }
                    }
                    if (language == null)
                    {
                        SetLanguage(1);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while resolving falls back to this fixed pt-PT entry with ID
                    // 1, so the getter still returns a language.
                    language = new Language() { LanguageID = 1, LanguageName = "pt-PT", Locale = "pt-PT" };
                }
                return language;
            }
        }
        /// <summary>
        /// Decided purely by substring matching on baseAddress, so any address containing "dev-api"
        /// or "localhost" counts as a test server.
        /// </summary>
        public bool TestVersion
        {
            get { return baseAddress.Contains("dev-api") || baseAddress.Contains("localhost"); }
        }

        /// <summary>
        /// Reading loads the session from the keychain through UpdateUser when nothing is cached. A
        /// user whose client_id is 0 is reported as null. Setting the property also swaps the
        /// bearer token on http, and setting null clears it.
        /// </summary>
        public UserLogin user
        {
            get
            {
                if (_user == null)
                {
                    UpdateUser();
                }
                if (_user == null || _user.client_id == 0)
                {
                    return null;
                }
                return _user;
            }
            set
            {
                _user = value;
                if (_user == null)
                {
                    this.http.Reset(null);
                }
                else
                    this.http.Reset(_user.access_token);
            }
        }
        Cart currentCart { get; set; }
        /// <summary>
        /// Stays null until CreateCart runs. DeleteCart cleans the cart in place but keeps the
        /// object.
        /// </summary>
        public Cart CurrentCart
        {
            get
            {
                if (currentCart != null)
                {
                    return currentCart;
                }

                return null;
            }
        }

        /// <summary>
        /// Initializes the service
        /// </summary>
        /// <param name="apiKey">The API Key you have been provided with</param>
        /// <param name="apiSecret">The API Secret you have been provided with</param>
        /// <param name="keyChainHelper">The keychain identifier</param>
        /// <param name="baseAddress">The base url of your sever</param>
        /// <param name="loyaltyUnity">The loyalty unity code used by your company</param> 
        /// <param name="codEmpresa">The ID of the enterprise code</param> 
        /// <param name="loyaltyAppToken">The laylty app token. This is given by your laylty manager</param>
        /// <param name="loadInit"></param>
        /// <param name="isKiosk">TRUE if the app is used has a kiosk</param>
        /// <param name="urlSocket">the WebSocket url</param>
        /// <param name="saveDataOffline">enbles the caching of http responses </param>
        /// <param name="logHttpErros">enables the logging of http responses</param>
        /// <param name="logPath">the path for saving http logs</param>
        /// <param name="offlineDataPath">the path saving cached http responses</param>
        public Manager(string apiKey, string apiSecret, IKeyChainHelper keyChainHelper, string baseAddress = null, int? loyaltyUnity = null, int? codEmpresa = null, string loyaltyAppToken = null, bool loadInit = true, bool isKiosk = false, string urlSocket = null, bool saveDataOffline = false, bool logHttpErros = false, string logPath = null, string offlineDataPath = null)
        {
            // This must run before http is built below, because the HTTPUtils constructor receives
            // the address resolved here.
            if (baseAddress != null && baseAddress.Length > 0)
                this.baseAddress = baseAddress;
            if (!string.IsNullOrEmpty(urlSocket))
                this.urlSocket = urlSocket;

            // Migration runs before anything below reads tokens, because UpdateUser at the end of
            // the constructor reads the keychain.
            if (keyChainHelper != null)
            {
                KeyChainUtils.Migrate(keyChainHelper);
            }

            this.apiKey = apiKey;
            this.apiSecret = apiSecret;

            this.LoadInit = loadInit;

            // The single HTTP client for the instance. Later logins only reset its token and never
            // replace the client.
            this.http = new HTTPUtils(this.baseAddress, apiKey, apiSecret, saveDataOffline, logHttpErros, logPath, offlineDataPath);
            cache = new Dictionary<string, IEnumerable>();
            // Loyalty needs all three values. When it is set up, UpdateUser restores a saved
            // session right away, so the token's external card can be synced with the loyalty
            // client's card number.
            if (loyaltyUnity != null && loyaltyAppToken != null && codEmpresa != null)
            {
                LoyaltyManager = new Loyalty((int)loyaltyUnity, loyaltyAppToken, (int)codEmpresa, this);
                UpdateUser();
            }
        }

        internal void OnStoreChanged(EventArgs eventArgs)
        {
            // The sender is null rather than this instance, so handlers cannot tell which Manager
            // raised the event.
            this.StoreChanged?.Invoke(null, eventArgs);
        }

        /// <summary>
        /// Sets the location to be used when searching store or starting the application
        /// </summary>
        /// <param name="location">User latitude and longitude</param>
        public void SetLocation(GoogleMapPlaceAPI.Location location)
        {
            this.CurrentLocation = location;
        }

        /// <summary>
        /// Sets the device UID
        /// </summary>
        /// <param name="deviceUID">UUID</param>
        public void SetDeviceUID(string deviceUID)
        {
            this.DeviceUID = deviceUID;
        }

        /// <summary>
        /// Sets the user language
        /// </summary>
        /// <param name="languageId">Language ID</param>
        public void SetLanguage(int languageId)
        {
            SetLanguage(string.Empty, languageId);
        }

        /// <summary>
        /// Sets the user language
        /// </summary>
        /// <param name="locale">Locale string</param>
        public void SetLanguage(string locale)
        {
            // The private overload matches by locale or by ID, so this passes -1 as the ID and
            // lets the locale decide the match.
            SetLanguage(locale, -1);
        }

        /// <summary>
        /// Set the user language to PT
        /// </summary>
        public void SetPT()
        {
            // Sets the field locally only. Unlike SetLanguage, it makes no GetInit call, no
            // profile update and no cache clearing.
            language = new Language() { LanguageID = 1, LanguageName = "pt-PT", Locale = "pt-PT" };
        }

        /// <summary>
        /// Switches language in four steps: reload bootstrap data for the new language, pick the
        /// matching entry from the server list, push the choice into the user's profile, and then
        /// drop the caches that were filled in the old language. Every failure is absorbed by the
        /// catch, which still leaves a language set.
        /// </summary>
        private void SetLanguage(string locale, int languageId)
        {
            bool clearCache = true;
            List<Language> languages = null;
            List<Language> filteredLanguages = null;
            try
            {
                // An early return when either key already matches the current language avoids a
                // GetInit round trip on repeated calls.
                if (language != null)
                    if (language.LanguageID == languageId || language.Locale == locale)
                        return;
                // Blocks the caller until the bootstrap finishes. baseData.Languages is then the
                // list the choice is made from.
                this.GetInit(CurrentLocation, languageId, locale).Wait();
                languages = baseData.Languages;
                filteredLanguages = languages.Where(x => x.Locale == locale || x.LanguageID == languageId).ToList();
                // When no language matches, the first server language is used and clearCache keeps
                // its default of true.
                if (filteredLanguages == null || filteredLanguages.Count == 0)
                    language = languages.First();
                else
                {
                    // Clears caches only when switching from an existing, different language. For
                    // example, going from ID 1 to ID 2 clears them, while the very first
                    // selection, with language null, leaves them alone.
                    clearCache = language != null && language.LanguageID != filteredLanguages[0].LanguageID;
                    language = filteredLanguages[0];
                }
                // Keeps the server in step: if the logged user prefers another language, the
                // profile is updated and UpdateUser(true) renews the token afterwards.
                var userProfile = GetUserProfile();
                if (userProfile != null && userProfile.PreferedLanguageID != language.LanguageID)
                {
                    userProfile.PreferedLanguageID = language.LanguageID;
                    UpdateUserProfile(userProfile);
                    UpdateUser(true);
                }
                if (clearCache)
                    this.ClearCache();
            }
            catch (Exception ex)
            {
                // Falls back to the first language from the server when a list was loaded,
                // otherwise to the fixed pt-PT entry.
                if (languages != null && languages.Count > 0)
                    language = languages.First();
                else
                    language = new Language() { LanguageID = 1, LanguageName = "pt-PT", Locale = "pt-PT" };
            }
        }

        /// <summary>
        /// Fetched once and kept for the life of the instance. Neither SetLanguage nor ClearCache
        /// refreshes it.
        /// </summary>
        public List<Language> GetLanguages()
        {
            if (languages != null)
                return languages;
            languages = Language.GetLanguages(this);
            return languages;
        }

        /// <summary>
        /// Drops menus, products, suggestions, ingredients and stores. Families, exclusions,
        /// characteristics, upgrades, searchable products, templates, groups and advertising remain
        /// cached.
        /// </summary>
        private void ClearCache()
        {
            this._MENUS_.Clear();
            this._PRODUCTS_.Clear();
            this._PRODUCT_SUGGESTION_.Clear();
            this._PRODUCT_INGREDIENT_.Clear();
            this._STORES_.Clear();
        }

        internal void ClearCache(string tableName)
        {
            cache.Remove(tableName);
        }

        /// <summary>
        /// Searches for delivery availability given a postal code
        /// </summary>
        /// <param name="postalCode">The client postal code</param>
        /// <param name="region">The 2 character ISO code of the region</param>
        /// <param name="locality">The city of service</param>
        /// <returns>List of stores</returns>
        public async Task<List<StoreObject>> SearchDelivery(string postalCode, string region = "pt", string locality = null)
        {
            // A null or empty postal code returns an empty list without any request.
            if (postalCode == null || postalCode.Length == 0)
                return new List<StoreObject>();
            return await StoreOB.SearchDelivery(this, postalCode, region, locality);
        }

        public CompanyObject GetCompany()
        {
            try
            {
                // A null deserialization result or any exception yields an empty CompanyObject
                // instead of null.
                return Utils.Deserialize<CompanyObject>(http.getRestResponse("api/query/GetCompany")) ?? new CompanyObject();
            }
            catch (Exception ex)
            {
                return new CompanyObject();
            }
        }

        public Agent GetStoreAgent(long storeID)
        {
            Agent ret = null;
            var url = "api/query/GetStoreAgent?storeID=" + storeID.ToString();
            try
            {
                // Failures are swallowed, so callers get null both for a missing agent and for a
                // failed request.
                ret = Utils.Deserialize<Agent>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return ret;
        }

        ApplicationObject _application { get; set; }
        /// <summary>
        /// Built on first access by SetApplication and then reused for the life of the instance.
        /// </summary>
        public ApplicationObject Application
        {
            get
            {
                if (_application == null)
                {
                    SetApplication();
                }
                return _application;
            }
        }

        void SetApplication()
        {
            try
            {
                // Makes sure a language exists before sections are requested, which may trigger a
                // synchronous GetInit.
                if (language == null)
                {
                    SetLanguage(1);
                }
                _application = new ApplicationObject();

                // A failed section fetch comes back as null from GetApplicationSections, so the
                // application object can exist with null sections.
                _application.applicationSections = GetApplicationSections(null);
            }
            catch (Exception ex)
            {

            }
        }

        public Application GetApplication()
        {
            try
            {
                return Utils.Deserialize<Application>(http.getRestResponse("api/query/GetApplication"));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Caches the full section list on first success. A null sectionParentID returns the whole
        /// list, and any other value returns only the sections with that parent.
        /// </summary>
        public List<ApplicationSection> GetApplicationSections(long? sectionParentID)
        {
            if (applicationSections != null)
            {
                if (sectionParentID == null)
                    return applicationSections;
                else
                    return applicationSections.Where(x => x.SectionParentID == sectionParentID).ToList();
            }
            // The request always asks for language ID 1, whatever CurrentLanguage is.
            var url = "api/query/GetSections?languageId=1";
            try
            {
                var data = http.getRestResponse(url);

                applicationSections = Utils.Deserialize<List<ApplicationSection>>(data);

                if (sectionParentID == null)
                    return applicationSections;
                else
                    return applicationSections.Where(x => x.SectionParentID == sectionParentID).ToList();
            }
            catch (Exception ex)
            {
                // On failure applicationSections stays null, so the next call tries the request
                // again.
                return null;
            }
        }

        public List<Model.ConfigurationValue> GetApplicationConfigurations()
        {
            var url = "api/query/GetConfigurationValues";
            try
            {
                // Any failure gives an empty list, so callers cannot tell an empty configuration
                // from a failed request.
                return Utils.Deserialize<List<ConfigurationValue>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                return new List<ConfigurationValue>();
            }
        }

        public List<Model.Brand> GetBrands()
        {
            var url = "api/query/GetBrands";
            try
            {
                return Utils.Deserialize<List<Model.Brand>>(http.getRestResponse(url));
            }
            catch
            {
                return new List<Model.Brand>();
            }
        }

        /// <summary>
        /// Both overloads delegate to StoreObject.GetStore. forceUpdate is passed through to decide
        /// whether a cached store may be reused.
        /// </summary>
        public StoreObject GetStore(long storeId, bool forceUpdate = false)
        {
            return StoreObject.GetStore(this, storeId, forceUpdate);
        }

        public StoreObject GetStore(String storeExternalID, bool forceUpdate = false)
        {
            return StoreObject.GetStore(this, storeExternalID, forceUpdate);
        }

        /// <summary>
        /// Does nothing while the connection is already open. Otherwise it creates a new connection
        /// to the update path and subscribes the three handlers. Exceptions are swallowed, so
        /// GetWebSocketConnectionStatus is the way to learn whether it worked.
        /// </summary>
        public void ConnectWebsockets()
        {
            try
            {
                if (this.connection != null && this.connection.IsOpen)
                    return;

                this.connection = WebSocketFactory.Create();
                this.connection.Open(this.urlSocket + "/UpdateData", null);
                this.connection.OnOpened += Connection_OnOpened;
                this.connection.OnMessage += Connection_OnMessage;
                this.connection.OnClosed += Connection_OnClosed;
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Reopens the same connection object whenever it closes, so the handlers subscribed in
        /// ConnectWebsockets stay attached across reconnects.
        /// </summary>
        private void Connection_OnClosed()
        {
            this.connection.Open(this.urlSocket + "/UpdateData", null);
        }

        void Send()
        {
            this.connection.Send("Hello World");
        }

        private void Connection_OnOpened()
        {

        }

        /// <summary>
        /// Handles store-update pushes in three cases. With a product ID, that single product is
        /// updated. With neither a product nor a family ID, the whole store is reloaded. A
        /// family-only message is ignored. In every case the store must already be in _STORES_.
        /// </summary>
        private void Connection_OnMessage(string message)
        {
            UpdateData data = Utils.Deserialize<UpdateData>(message);
            if (data == null)
                return;
            // Single-product update for a cached store that has its store data loaded.
            if(data.Product.HasValue)
            {
                StoreObject store;
                if(this._STORES_.TryGetValue(data.Store, out store))
                {
                    if(store?.store != null)
                    {
                        // In kiosk mode the product is not touched. Only KioskForceProductsUpdate
                        // is raised, so the kiosk reloads its products on its own schedule.
                        if (this.KioskID > 0)
                        {
                            this.KioskForceProductsUpdate = true;
                            AcknowledgeWebSocketMessage(DateTime.Now, null);
                        }
                        else
                            SectionProductObject.UpdateProduct(this, store, data.Product.Value);

                        AcknowledgeWebSocketMessage(DateTime.Now, null);
                        return;
                    }
                }
            }
            else if (data.Product == null)
            {
                StoreObject store;
                // A message that carries only a family ID falls through without effect.
                if (data.ProductFamily == null)
                {
                    if (this._STORES_.TryGetValue(data.Store, out store))
                    {
                        // Refetches the store with forceUpdate, raises StoreChanged and replaces
                        // the cache entry. Kiosks then only set the reload flag, while other
                        // clients reload the products with refresh.
                        var updatedStore = StoreObject.GetStore(this, data.Store, true);
                        OnStoreChanged(EventArgs.Empty);
                        this._STORES_[data.Store] = updatedStore;

                        if (this.KioskID > 0)
                            this.KioskForceProductsUpdate = true;
                        else
                            SectionProductObject.GetProducts(this, updatedStore, true, true);


                        AcknowledgeWebSocketMessage(DateTime.Now, null);
                    }
                }
            }
        }

        public bool GetWebSocketConnectionStatus()
        {
            // Reports false when no connection has been created yet.
            return (this.connection?.IsOpen ?? false);
        }

        /// <summary>
        /// Get stores with precedence to add shadows
        /// </summary>
        /// <param name="currentLocation">User current location</param>
        /// <returns>List of stores</returns>
        public async Task<List<StoreObject>> GetStoresWithShadow(RestaurantApp.GoogleMapPlaceAPI.Location currentLocation)
        {
            // Records the location, then bootstraps through GetInit only when baseData is missing.
            // If bootstrap still produced nothing, it queries stores directly. Any exception gives
            // an empty list.
            try
            {
                CurrentLocation = currentLocation;
                if (baseData == null)
                    await GetInit(currentLocation);
                if (baseData == null)
                    return await StoreOB.GetStoresWithShadow(this, currentLocation);

                return baseData.StoresWithShadow;
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Returns all stores
        /// </summary>
        /// <returns>List of stores</returns>
        public async Task<List<StoreObject>> GetAllStores(bool cacheResult = true)
        {
            try
            {
                // Delegates to StoreOB.GetAllStores and turns any failure into an empty list.
                // cacheResult is passed through unchanged.
                return await StoreOB.GetAllStores(this, cacheResult);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Retrives store new stores or active store near the current location
        /// Store in the surroundings order by precedence: discount offer, highlight, favorite and other
        /// </summary>
        /// <param name="currentLocation">User current location</param>
        public async Task<List<StoreObject>> GetNewStores(GoogleMapPlaceAPI.Location currentLocation)
        {
            try
            {
                // Same pattern as GetStoresWithShadow. Once baseData exists, its NewStores list is
                // returned even if the location passed in has changed.
                CurrentLocation = currentLocation;
                if (baseData == null)
                    await GetInit(currentLocation);
                if (baseData == null)
                    return await StoreOB.GetNewStores(this, currentLocation);
                return baseData.NewStores;
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Searches store clients by name
        /// </summary>
        /// <param name="storeID">St. Store ID</param>
        /// <param name="query"></param>
        /// <returns>String list containing the store clients</returns>
        public List<StoreClient> SearchStoreClients(long storeId, string query = null)
        {
            // Returns null on failure. query is placed into the URL as given.
            var url = string.Format("api/client/search?storeId={0}&searchValue={1}", storeId, query);
            List<StoreClient> ret = null;
            try
            {
                ret = Utils.Deserialize<List<StoreClient>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return ret;
        }
        /// <summary>
        /// Create a client to be used on a store
        /// </summary>
        /// <param name="storeId">St. Store ID</param>
        /// <param name="name">Client name</param>
        /// <param name="email">Client email. Can't already exist inside the store clients</param>
        /// <param name="phoneNumber">Client phone number</param>
        /// <param name="taxNumber">Client tax number</param>
        /// <param name="address">Client</param>
        /// <param name="postalCode">Client postal code</param>
        /// <param name="city">Client city</param>
        /// <returns>St. Store client</returns>
        /// <exception cref="RestaurantApp.HTTPException">If the email is already registered to the store</exception>
        public StoreClient CreateClientForStore(long storeId, string name, string email, string phoneNumber, string taxNumber, string address, string postalCode, string city)
        {
            String url_create_client = "api/client/createForStore";

            // Null arguments are sent as empty strings, so the JSON body always has all eight
            // keys.
            var postJson = new JObject
            {
                { "storeId", storeId },
                { "name", name ?? "" },
                { "email", email ?? "" },
                { "phoneNumber", phoneNumber ?? "" },
                { "taxNumber", taxNumber ?? "" },
                { "address", address ?? "" },
                { "postalCode", postalCode ?? "" },
                { "city", city ?? "" }
            };
            String postData = postJson.ToString(Formatting.None);

            StoreClient client = null;
            try
            {
                var content = new StringContent(postData, Encoding.UTF8, "application/json");

                client = Utils.Deserialize<StoreClient>(http.postRestResponse(url_create_client, content, false));
            }
            catch (HTTPException ex)
            {
                // A 409 Conflict is rethrown as ArgumentException. Any other HTTP error is
                // swallowed, and the method then returns null.
                if (ex.Code == HttpStatusCode.Conflict)
                {
                    throw new ArgumentException("Email is already registered to this store.");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return client;
        }

        public int? GetStoreCurrentPeople(long storeID)
        {
            var url = "api/store/GetStoreCurrentPeople?storeID=" + storeID.ToString();
            int? return_people = null;
            try
            {
                // Null both when the server sends null and when the request fails.
                return_people = Utils.Deserialize<int?>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return return_people;
        }

        /// <summary>
        /// Builds the family list shown for a store. Root families get their subfamilies and
        /// products attached. A synthetic daily-menu family is added once per store when daily
        /// products exist, and one synthetic family is added per product group. The caller sorts
        /// the result by Position.
        /// </summary>
        private List<SectionProductFamilyObject> GetProductAndFamiliesTree(IEnumerable<SectionProductFamilyObject> familyTree, IEnumerable<SectionProductObject> products, StoreObject store, bool localStock)
        {
            var ret = new List<SectionProductFamilyObject>();
            // Only families without a parent are treated as roots here. SetSubFamilies attaches
            // the deeper levels from the same familyTree.
            foreach (var fam in familyTree.Where(x => x.productFamily.ProductFamilyParentID == null).ToList())
            {
                fam.StoreID = store.store.StoreID;
                fam.SetSubFamilies(familyTree, products, store, localStock);

                // A product belongs to a root family through its own ProductFamilyID or through
                // any entry of its ProductFamilies list. Products are ordered by Position.
                fam.AllProducts = products.Where(x => x.product.ProductFamilyID == fam.productFamily.ProductFamilyID || x.ProductFamilies?.Any(productFamily => productFamily.ProductFamilyID == fam.productFamily.ProductFamilyID) == true).OrderBy(p => p.product.Position).ToList();
                // Families with production-table validation refresh stock from the server unless
                // localStock is set.
                if (fam.productFamily.ProdutionTableValidation != null && !localStock)
                    fam.UpdateStock(store.store.StoreID, fam.productFamily.ProdutionTableValidation.Value);

                // A family without products is dropped, unless it has production-table validation,
                // in which case it is kept even when empty.
                if (!fam.SectionProductFamilyHasProducts())
                    if (fam.productFamily.ProdutionTableValidation == null)
                        continue;
                ret.Add(fam);
            }
            // The daily family needs a store with daily menus and at least one product that is
            // daily today or scheduled as daily on later days.
            if (store.store.HasDailyMenus)
                if (products.Any(x => x.product.IsDailyProduct) || products.Any(x => x.ProductDailyForNextDays?.Any() == true && !x.product.IsDailyProduct))
                {
                    // Looks for ID 99999999 in the store's cached families. Because the new family
                    // is appended to that cache further down, it is built at most once per store
                    // until the cache is cleared.
                    if (!_PRODUCT_ALL_FAMILY_[store.store.StoreID].Any(x => x.productFamily.ProductFamilyID == 99999999))
                    {
                        // Position -10000 places this family ahead of ordinary families once
                        // GetProductFamilies sorts by Position. Today's daily products are ordered
                        // by their start time.
                        var fam = new SectionProductFamilyObject()
                        {
                            productFamily = new SectionProductFamily() { ProductFamilyID = 99999999, Position = -10000, ProductsHasImages = true },
                            productFamilyTranslation = new SectionProductFamilyTranslation("Pratos do dia"),
                            AllProducts = products.Where(x => x.product.IsDailyProduct).OrderBy(x => x.product.DailyStartTime).ToList(),
                            StoreID = store.store.StoreID, IsDailyMenuFamily = true, manager = this
                        };
                        // Renumbers positions from 1 and writes the synthetic family ID into the
                        // shared product objects themselves. A product with a ProductBase takes
                        // its productStore from the base product.
                        int position = 1;
                        foreach (var prod in fam.AllProducts)
                        {
                            prod.product.ProductFamilyID = 99999999;
                            prod.product.Position = position;
                            if (prod.product.ProductBase != null)
                                prod.productStore = GetProduct(store, prod.product.ProductBase.Value).productStore;
                            position++;
                        }
                        // Products scheduled for later days are appended after today's, ordered by
                        // their earliest start, and continue the position count. For example, with
                        // three items today, the first later-day product gets position 4.
                        var products_daily = products.Where(x => x.ProductDailyForNextDays?.Any() == true && !x.product.IsDailyProduct).OrderBy(x => x.ProductDailyForNextDays.Min(y => y.DateTimeStart)).ToList();
                        if (products_daily.Any())
                        {
                            foreach (var prod in products_daily)
                            {
                                prod.product.ProductFamilyID = 99999999;
                                prod.product.Position = position;
                                if (prod.product.ProductBase != null)
                                    prod.productStore = GetProduct(store, prod.product.ProductBase.Value).productStore;
                                fam.AllProducts.Add(prod);
                                position++;
                            }
                        }
                        _PRODUCT_ALL_FAMILY_[store.store.StoreID].Add(fam);
                        ret.Add(fam);
                    }
                }

            // Uses the indexer, so the store must already have an entry in _PRODUCT_GROUPS.
            // Otherwise the exception propagates to the caller's catch.
            var productGroups = _PRODUCT_GROUPS[store.store.StoreID];

            if (productGroups?.sectionProductGroups?.Any() == true)
            {
                // Group families take IDs counting down from 999999999 and positions counting down
                // from -20000. The first group gets 999999999 at -20000 and the second gets
                // 999999998 at -20001. After the ascending sort, later groups therefore appear
                // first, all ahead of the daily family.
                if (!_PRODUCT_ALL_FAMILY_[store.store.StoreID].Any(x => x.productFamily.ProductFamilyID == 999999999))
                {
                    var fam_id = 999999999;
                    int position = -20000;
                    foreach (var item in productGroups.sectionProductGroups)
                    {
                        var groupProducts = productGroups.sectionProductGroupProducts.Where(x => x.ProductGroupID == item.ProductGroupID).ToList();
                        if (groupProducts != null && groupProducts.Any())
                        {
                            var fam = new SectionProductFamilyObject()
                            {
                                productFamily = new SectionProductFamily() { ProductFamilyID = fam_id, Position = position, ProductsHasImages = true },
                                productFamilyTranslation = new SectionProductFamilyTranslation() { Description = item.Name, Name = item.Name, LanguageID = CurrentLanguage.LanguageID, ProductFamilyID = fam_id },
                                AllProducts = products.Where(x => groupProducts.Any(y => y.ProductID == x.product.ProductID)).ToList(),
                                StoreID = store.store.StoreID, IsDailyMenuFamily = false, manager = this
                            };
                            // The group's own image is used when present. Otherwise the first
                            // image of the group's first product is used.
                            fam.productFamily.Image = item.Image ?? fam.AllProducts?.FirstOrDefault()?.images?.FirstOrDefault()?.ProductImagePath ?? null;

                            // Only groups that matched at least one of the filtered products are
                            // returned. The ID and position still advance for every group that has
                            // product links.
                            if (fam.AllProducts?.Any() == true)
                                ret.Add(fam);
                            fam_id--;
                            position--;
                        }
                    }
                }
            }

            return ret;
        }

        public List<SectionProductFamilyObject> GetAllFamilies(long storeID)
        {
            // Calls GetProducts for its side effects and then reads the store's full family list,
            // which includes families without visible products.
            GetProducts(GetStore(storeID));
            return this._PRODUCT_ALL_FAMILY_[storeID];
        }

        /// <summary>
        /// Returns a lazy filter over the cached families that have production-table validation. It
        /// returns null when the lookup throws or the list is null.
        /// </summary>
        public IEnumerable<SectionProductFamilyObject> GetProductFamiliesWithProduction(StoreObject store)
        {
            try
            {
                GetProducts(store, true);
                var allFamilies = this._PRODUCT_ALL_FAMILY_[store.store.StoreID];
                if (allFamilies != null)
                    return allFamilies.Where(x => x.productFamily.ProdutionTableValidation != null);
            }
            catch
            {
            }
            return null;

        }

        /// <summary>
        /// Pipeline behind the menu screen: load products, read the cached families, apply every
        /// exclusion with the Products template rule, keep only top-level products, build the
        /// family tree, then sort it by Position. Any exception makes it return null.
        /// </summary>
        public List<SectionProductFamilyObject> GetProductFamilies(StoreObject store, bool localStock = false, int? deliveryType = null, bool publishedFamiliesOnly = true, bool refresh = false, bool filterAvailable = false)
        {
            List<SectionProductFamilyObject> ret = null;
            try
            {
                var dbProducts = GetProducts(store, publishedFamiliesOnly, refresh);
                var families = _PRODUCT_ALL_FAMILY_[store.store.StoreID];
                dbProducts = GetFiterExclusionsProducts(store.store.StoreID, dbProducts, deliveryType, filterAvailable, (int)ProductTemplateFilter.Products);
                // Products with a ProductParentId are left out here, so child products never
                // appear directly in a family.
                dbProducts = dbProducts.FindAll(x => x.product.ProductParentId == null);

                ret = GetProductAndFamiliesTree(families, dbProducts, store, localStock);
                ret = ret.OrderBy(x => x.productFamily.Position).ToList();
            }
            catch (Exception ex)
            {
            }
            return ret;
        }

        /// <summary>
        /// Narrows a product list step by step: delivery-type exclusions, today's weekday
        /// exclusions, date range, availability, daily time window, then templates. Each step
        /// replaces products with a new list. An exception at any step ends filtering and returns
        /// the list as filtered up to that point.
        /// </summary>
        public List<SectionProductObject> GetFiterExclusionsProducts(long storeID, List<SectionProductObject> products, int? deliveryType = null, bool filterAvailable = false, int templateFilterType = 0)
        {
            try
            {
                // Applies only when a delivery type is given. The store must have an entry in the
                // delivery-exclusion dictionary, or the indexer throws into the catch.
                if (deliveryType != null && this._PRODUCT_EXCLUSION_DELIVERY_[storeID] != null)
                {
                    var query = from exc in this._PRODUCT_EXCLUSION_DELIVERY_[storeID].Where(e => e.DeliveryTypeID == deliveryType)
                                join prod in products on exc.ProductID equals prod.product.ProductID
                                select prod;
                    products = products.Except(query).ToList();
                }

                // Compares exclusion rows with today's DayOfWeek as an integer, where Sunday is 0
                // and Saturday is 6.
                if (this._PRODUCT_EXCLUSION_DAY_[storeID] != null)
                {
                    var query = from exc in this._PRODUCT_EXCLUSION_DAY_[storeID].Where(e => e.DayOfWeek == (int)DateTime.Now.DayOfWeek)
                                join prod in products on exc.ProductID equals prod.product.ProductID
                                select prod;
                    products = products.Except(query).ToList();
                }
                if (products != null)
                {
                    // Open ends of the range default to 2000-01-01 and 2099-01-01. For example, a
                    // product with no StartDate whose EndDate was yesterday is removed, and one
                    // with StartDate tomorrow is removed too.
                    if (products.Any(q => q.product.StartDate != null || q.product.EndDate != null))
                    {
                        var startDate = new DateTime(2000, 1, 1);
                        var endDate = new DateTime(2099, 1, 1);
                        var curDate = DateTime.Now.Date;

                        var queryStartEndDates = from q in products.Where(q => q.product.StartDate != null || q.product.EndDate != null).Where(q => curDate < q.product.StartDate.GetValueOrDefault(startDate) || curDate > q.product.EndDate.GetValueOrDefault(endDate))
                                                 select q;
                        if (queryStartEndDates != null && queryStartEndDates.Any())
                            products = products.Except(queryStartEndDates).ToList();
                    }
                }
                // Either the argument or the global ApplyProductFilterOnlyAvailabled switch
                // triggers removal of products flagged unavailable.
                if (filterAvailable || ApplyProductFilterOnlyAvailabled)
                {
                    if (products != null)
                    {
                        if (products.Any(q => q.product.Available == false))
                        {
                            var queryAvailable = from q in products.Where(q => q.product.Available == false)
                                                 select q;
                            products = products.Except(queryAvailable).ToList();
                        }
                    }
                }
                if (products != null)
                {
                    // Only products with a daily window that has a start time are checked. For a
                    // single window of 11:00–14:00, a call at 15:00 removes the product and a call
                    // at 12:30 keeps it.
                    if (products.Any(q => q.ProductDailyTypeProducts.Any(w => !string.IsNullOrEmpty(w.StartTime))))
                    {
                        var products_daily = products.Where(q => q.ProductDailyTypeProducts.Any(w => !string.IsNullOrEmpty(w.StartTime)));
                        var time = DateTime.Now;
                        var timeToCompare = new TimeSpan(time.Hour, time.Minute, time.Second);
                        products_daily = products_daily.Where(q => q.ProductDailyTypeProducts.Any(w => timeToCompare < w.TimeDailyStart || timeToCompare > w.TimeDailyEnd));
                        if (products_daily != null && products_daily.Any())
                            products = products.Except(products_daily).ToList();
                    }
                }
                // Template filtering runs only for a non-zero filter type and a non-empty
                // UsedProductTemplates.
                if (templateFilterType > 0 && this.UsedProductTemplates?.Any() == true)
                {
                    switch (templateFilterType)
                    {
                        // Products mode keeps only products listed by the templates.
                        case (int)ProductTemplateFilter.Products:
                            {
                                var templateProds = SectionProductsTemplate.GetTemplateProducts(this, this.UsedProductTemplates);
                                products = products.Where(x => templateProds.Any(y => x.product.ProductID == y)).ToList();
                            }
                            break;
                        // ProductsMenu mode removes the templates' excluded products and keeps
                        // everything else.
                        case (int)ProductTemplateFilter.ProductsMenu:
                            {
                                var templateProds = SectionProductsTemplate.GetTemplateExcludedProducts(this, this.UsedProductTemplates);
                                products = products.Where(x => !templateProds.Any(y => x.product.ProductID == y)).ToList();
                            }
                            break;
                        case (int)ProductTemplateFilter.Suggestion:
                            // Suggestion mode needs at least one template that allows suggestions.
                            // Without one, it returns an empty list, so no suggestions are shown.
                            var tempWithSuggestive = this.UsedProductTemplates.FirstOrDefault(x => x.AllowSuggestive);
                            if (tempWithSuggestive != null)
                            {
                                var templateProds = SectionProductsTemplate.GetTemplateProducts(this, this.UsedProductTemplates);
                                products = products.Where(x => templateProds.Any(y => x.product.ProductID == y)).ToList();
                            }
                            else
                                products = new List<SectionProductObject>();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return products;
        }

        public List<StoreObject> GetStoresShopping(long shoppongId)
        {
            try
            {
                // Blocks on the async store query and returns null on any failure.
                return StoreOB.GetStoresShopping(this, shoppongId).Result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public List<SectionProductObject> GetProducts(StoreObject store, bool publishedFamiliesOnly = true, bool refresh = false)
        {
            // Note the argument order: refresh is passed before publishedFamiliesOnly to
            // SectionProductObject.GetProducts.
            return SectionProductObject.GetProducts(this, store, refresh, publishedFamiliesOnly);
        }

        public SectionProductObject GetProduct(StoreObject store, long productID)
        {
            try
            {
                // Returns null when the product is not in the store, but an empty
                // SectionProductObject when loading throws.
                return GetProducts(store).Where(x => x.product.ProductID == productID).FirstOrDefault();
            }
            catch
            {
                return new SectionProductObject();
            }
        }

        public SectionProductObject GetProductByExternalID(StoreObject store, long ProductExternalID)
        {
            try
            {
                // Missing external IDs count as 0, so asking for external ID 0 can match a product
                // that has none.
                return GetProducts(store).Where(x => x.product.ProductExternalID.GetValueOrDefault() == ProductExternalID).FirstOrDefault();
            }
            catch
            {
                return new SectionProductObject();
            }
        }

        /// <summary>
        /// Get all the Products that can be added to a given Product Family
        /// </summary>
        /// <param name="productFamilyID">St. Product Family unique ID</param>
        /// <param name="storeID">Store on which the Products shall be searched</param>
        /// <returns></returns>
        public List<SectionProductObject> GetProductForFamily(long productFamilyID, long storeID, bool filterAvailable = false)
        {
            // The cart's delivery type, if a cart exists, drives delivery exclusions. No template
            // filter is applied because the default type is 0.
            var products = GetProducts(GetStore(storeID));
            products = GetFiterExclusionsProducts(storeID, products, (int?)CurrentCart?.DeliveryType, filterAvailable);
            return products.Where(x => x.product.ProductFamilyID == productFamilyID).ToList();
        }

        /// <summary>
        /// Given a Product, get its Characteristics, if it has any
        /// </summary>
        /// <param name="product">St. SectionProductObject</param>
        /// <returns></returns>
        public IEnumerable<SectionProductCharacteristic> GetCharacteristics(SectionProductObject product)
        {
            // -1 marks a missing store or product, and either one makes the method return null
            // before touching the cache.
            long storeID = product?.productStore?.StoreID ?? -1;
            long productId = product?.product?.ProductID ?? -1;

            if (storeID == -1 || productId == -1)
                return null;

            try
            {
                if (!this._PRODUCT_CHARATERISTIC.ContainsKey(storeID))
                    return null;

                // Returns a lazy sequence over the store's cached characteristics, filtered when
                // enumerated.
                return this._PRODUCT_CHARATERISTIC[storeID].Where(query => query.ProductID == productId);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get the upgrade Products of a product, or the product itself if there are no upgrades available
        /// </summary>
        /// <param name="product">St. SectionProductObject</param>
        /// <returns></returns>
        public IEnumerable<SectionProductUpgrade> GetProductUpgradeList(SectionProductObject product)
        {
            long storeID = product?.productStore?.StoreID ?? -1;
            long productId = product?.product?.ProductID ?? -1;

            if (storeID == -1 || productId == -1)
                return null;

            try
            {
                if (!this._PRODUCT_UPGRADE.ContainsKey(storeID))
                    return null;

                // When the product has no upgrades, a one-item list pointing the product at itself
                // is returned. For product 42, that is ProductID 42 with ProductUpgradeID 42. It
                // returns null only when the store has no upgrade data at all.
                var items = this._PRODUCT_UPGRADE[storeID].Where(query => query.ProductID == productId);

                if (items != null && items.Count() > 0)
                {
                    return this._PRODUCT_UPGRADE[storeID].Where(query => query.ProductID == productId);
                }
                else
                {
                    List<SectionProductUpgrade> pUpgrades = new List<SectionProductUpgrade>();

                    pUpgrades.Add(new SectionProductUpgrade() { ProductID = productId, ProductUpgradeID = productId });
                    return pUpgrades;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get Product Upgrade, if a product has any available upgrade
        /// </summary>
        /// <param name="product">St. SectionProductObject</param>
        /// <returns></returns>
        public long? GetProductUpgrade(SectionProductObject product)
        {
            long storeID = product?.productStore?.StoreID ?? -1;
            long productId = product?.product?.ProductID ?? -1;

            if (storeID == -1 || productId == -1)
                return null;

            try
            {
                if (!this._PRODUCT_UPGRADE.ContainsKey(storeID))
                    return null;

                // Gives the first upgrade's ID, or the product's own ID when none exists. For
                // product 42 with no upgrade row, the result is 42.
                return this._PRODUCT_UPGRADE[storeID].Where(query => query.ProductID == productId)?.FirstOrDefault()?.ProductUpgradeID ?? productId;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return null;
        }

        public List<SectionProductObject> GetSearchableProducts(StoreObject store)
        {
            if (!this._PRODUCT_SEARCHABLE.ContainsKey(store.store.StoreID))
                return new List<SectionProductObject>();

            return this._PRODUCT_SEARCHABLE[store.store.StoreID];
        }

        /// <summary>
        /// Sets the searchable products of a given Store
        /// </summary>
        /// <param name="store"></param>
        public void SetSearchableProducts(StoreObject store)
        {
            // Searchable products are those whose family has products and is either a root family
            // or the parent of a listed subfamily. The result replaces any earlier entry for the
            // store.
            List<SectionProductObject> fullProducts = this.GetProducts(store, true);
            List<SectionProductFamilyObject> families = this.GetProductFamilies(store)?.Where(query => query.Products.Count > 0).ToList();
            List<SectionProductFamilyObject> SubFam = families.Where(x => x.productFamily.ProductFamilyParentID != null).ToList();
            // SubFam holds the listed families that have a parent. A non-root family is kept only
            // if one of those subfamilies points back to it.
            families = families.Where(item => {
                return item.productFamily.ProductFamilyParentID == null || SubFam.Any(y => y.productFamily.ProductFamilyParentID == item.productFamily.ProductFamilyID);
            }).ToList();
            var query = fullProducts?.Where(item => families.Any(x => x.productFamily.ProductFamilyID == item.product.ProductFamilyID));

            // Upsert: stores null when there were no products to filter, so GetSearchableProducts
            // can then return null for that store.
            if (this._PRODUCT_SEARCHABLE.TryGetValue(store.store.StoreID, out var value))
                this._PRODUCT_SEARCHABLE[store.store.StoreID] = query != null ? query.ToList() : null;
            else
                this._PRODUCT_SEARCHABLE.Add(store.store.StoreID, query != null ? query.ToList() : null);
        }

        /// <summary>
        /// Get the list of highlights of given Store
        /// </summary>
        /// <returns></returns>
        public List<SectionProductObject> GetStoreHighlightsProducts(long storeID)
        {
            // Returns null, not an empty list, when there are no highlights or none match the
            // store or its brand.
            List<SectionProductObject> fullProducts = null;

            if (this.ProductsHighlights?.Any() == true)
            {
                var store = this.GetStore(storeID, false);
                var filterHighlight = this.ProductsHighlights.Where(x =>
                x.Stores.Any(y => y.StoreID == storeID) ||
                x.Brands.Any(y => y.BrandID == store.store.BrandID)).ToList();
                // The products are returned in highlight order. With highlights for products 7
                // then 3, the result lists 7 first, because sorting uses each product's index in
                // this list.
                var order = new List<long>();
                foreach (var item in filterHighlight)
                    order.Add(item.ProductID);
                if (filterHighlight != null && filterHighlight.Any())
                    fullProducts = this.GetProducts(store).Where(x => filterHighlight.Any(y => y.ProductID == x.product.ProductID))
                        .OrderBy(d => order.IndexOf(d.product.ProductID)).ToList();
            }
            return fullProducts;
        }

        private string GetToken()
        {
            return KeyChainUtils.GetKey("appToken");
        }

        /// <summary>
        /// Stores the whole serialized login, including its expiry, under "appToken". UpdateUser
        /// later reads this entry back.
        /// </summary>
        protected bool SaveToken(UserLogin userParam)
        {
            return KeyChainUtils.SetKey("appToken", Utils.Serialize<UserLogin>(userParam));
        }

        /// <summary>
        /// Save a boolean that allows the app to know if this is the first app use
        /// </summary>
        /// <returns>Success</returns>
        public bool FirstUse()
        {
            // Only the presence of the key matters: any non-empty stored value means the app has
            // been used before.
            if (string.IsNullOrEmpty(KeyChainUtils.GetKey("FirstUse")))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Save a boolean that allows the app to know if this is the first app use
        /// </summary>
        /// <returns>Success</returns>
        public bool SaveFirstUse()
        {
            // Stores a serialized false, which just makes the key present for FirstUse.
            if (KeyChainUtils.SetKey("FirstUse", Utils.Serialize<bool>(false)))
                return true;
            else
                return false;
        }

        public string GetUUID()
        {
            return KeyChainUtils.GetKey("UUIDToken");
        }

        public string GetFCMToken()
        {
            return KeyChainUtils.GetKey("FCMToken");
        }

        public string GetDeviceModel()
        {
            return KeyChainUtils.GetKey("DeviceModel");
        }

        public string GetDeviceName()
        {
            return KeyChainUtils.GetKey("DeviceName");
        }
        public enum PlatformEnum
        {
            Undefined = 0, Android, iOS
        }
        /// <summary>
        /// Parses the stored platform number. "1" gives Android, while a missing or unparsable
        /// value gives Undefined (0).
        /// </summary>
        public PlatformEnum GetDevicePlatform()
        {
            var strPlatform = KeyChainUtils.GetKey("DevicePlatform");
            if (String.IsNullOrWhiteSpace(strPlatform))
                return PlatformEnum.Undefined;
            int value = 0;
            int.TryParse(strPlatform, out value);
            return (PlatformEnum)value;
        }

        /// <summary>
        /// Saves device information to chain key
        /// </summary>
        /// <param name="uuid">Device UUID</param>
        /// <param name="fcmToken">Firebase cloud messaging token</param>
        /// <param name="device">Device name</param>
        /// <param name="model">Device model</param>
        /// <returns></returns>
        public bool SaveDeviceInfo(int platform, string uuid, string fcmToken, string device, string model)
        {
            // The platform is always written. Each other value is written only when not null, and
            // because of the short-circuit &&, once a write fails the later writes are skipped and
            // false is returned.
            var ret = KeyChainUtils.SetKey("DevicePlatform", platform.ToString());
            if (uuid != null)
                ret = ret && KeyChainUtils.SetKey("UUIDToken", uuid);
            if (fcmToken != null)
                ret = ret && KeyChainUtils.SetKey("FCMToken", fcmToken);
            if (device != null)
                ret = ret && KeyChainUtils.SetKey("DeviceName", device);
            if (model != null)
                ret = ret && KeyChainUtils.SetKey("DeviceModel", model);
            return ret;
        }

        /// <summary>
        /// Uses the same key as client tokens, so an employee login replaces a saved client session
        /// and the other way round.
        /// </summary>
        protected bool SaveToken(UserLoginEmployee userParam)
        {
            return KeyChainUtils.SetKey("appToken", Utils.Serialize<UserLoginEmployee>(userParam));
        }

        private bool DeleteToken()
        {
            return KeyChainUtils.DeleteKey("appToken");
        }

        /// <summary>
        /// Fetches a fresh login from the token endpoint, optionally for a specific external card.
        /// On success it saves the login and assigns user, which also resets http's bearer token.
        /// Failures only log and leave the current user as it was.
        /// </summary>
        private void UserRenewToken(string token, string externalCardID = null)
        {
            var url = "api/client/token";
            if (!string.IsNullOrWhiteSpace(externalCardID))
                url += "?externalCardID=" + externalCardID;
            try
            {
                var renewedUser = Utils.Deserialize<UserLogin>(http.getRestResponse(url));
                if (renewedUser != null)
                {
                    SaveToken(renewedUser);
                    this.user = renewedUser;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Form-encoded registration. On success it saves the token, sets user and registers the
        /// device without a re-login. Server rejections are mapped to UserRegisterResult through
        /// the ErrorCode field of the error body.
        /// </summary>
        public UserLogin.UserRegisterResult UserRegister(string username, string password,
                                                         string name, UserProfile.SexEnum sex, string loyaltyCard, string email)
        {
            string token = null;

            var arguments = new List<KeyValuePair<string, string>>();
            arguments.Add(new KeyValuePair<string, string>("username", username));
            arguments.Add(new KeyValuePair<string, string>("password", password));
            arguments.Add(new KeyValuePair<string, string>("name", name));
            arguments.Add(new KeyValuePair<string, string>("email", email));
            // Any value other than Male or Female is sent as "U".
            arguments.Add(new KeyValuePair<string, string>("sex", sex == UserProfile.SexEnum.Male ? "M"
                                            : (sex == UserProfile.SexEnum.Female ? "F" : "U")));
            if (!String.IsNullOrEmpty(loyaltyCard))
                arguments.Add(new KeyValuePair<string, string>("LoyaltyCard", loyaltyCard));

            try
            {
                var content = new FormUrlEncodedContent(arguments);
                // A null deserialization result throws on access_token and ends in the general
                // catch as ERROR.
                var registeredUser = Utils.Deserialize<UserLogin>(http.postRestResponse("api/client/RegisterClient", content, false));
                token = registeredUser.access_token;
                SaveToken(registeredUser);
                this.user = registeredUser;

                this.RegisterDevice(false);
            }
            catch (HTTPException ex)
            {
                // The error body is expected to be JSON with an integer ErrorCode, which is cast
                // straight to the result enum. When the body cannot be parsed, the result is
                // ERROR.
                try
                {
                    var error = JObject.Parse(ex.MessageException);
                    return (UserLogin.UserRegisterResult)(int)error["ErrorCode"];
                }
                catch
                {
                }
                return Model.UserLogin.UserRegisterResult.ERROR;
            }
            catch (Exception ex)
            {
                return Model.UserLogin.UserRegisterResult.ERROR;
            }

            if (token == null)
                return Model.UserLogin.UserRegisterResult.ERROR;
            return Model.UserLogin.UserRegisterResult.OK;
        }

        /// <summary>
        /// JSON-based registration. A loyalty card without a card token is first registered with
        /// the loyalty manager. Its access token is then sent along, and a generated username
        /// replaces the given one. The rest matches the form-based overload.
        /// </summary>
        public UserLogin.UserRegisterResult UserRegister(UserLoginRegister userRegister, bool autoCreateLoyaltyCard = false, string loyaltyCardLowerLimit = null, string loyaltyCardHightLimit = null)
        {
            string token = null;
            string customerID = null;
            if (userRegister.Name == null)
                userRegister.Name = "";
            try
            {
                if (!String.IsNullOrEmpty(userRegister.LoyaltyCard) && String.IsNullOrEmpty(userRegister.LoyaltyCardToken))
                {
                    // A failed loyalty registration returns ERROR before anything is sent to the
                    // platform.
                    if (!LoyaltyManager.RegisterUser(userRegister, out customerID, autoCreateLoyaltyCard, loyaltyCardLowerLimit, loyaltyCardHightLimit))
                        return Model.UserLogin.UserRegisterResult.ERROR;
                    userRegister.LoyaltyCardToken = LoyaltyManager.Client.AccessToken;
                    // The username becomes the current tick count, a long decimal number, so it
                    // differs on every call.
                    userRegister.Username = DateTime.Now.Ticks.ToString();
                }

                var content = new StringContent(Utils.Serialize<UserLoginRegister>(userRegister), Encoding.UTF8, "application/json");
                var registeredUser = Utils.Deserialize<UserLogin>(http.postRestResponse("api/client/RegisterClient", content, false));
                token = registeredUser.access_token;
                SaveToken(registeredUser);
                this.user = registeredUser;
                this.RegisterDevice(false);
            }
            catch (HTTPException ex)
            {
                try
                {
                    var error = JObject.Parse(ex.MessageException);
                    return (UserLogin.UserRegisterResult)(int)error["ErrorCode"];
                }
                catch
                {

                }
                return Model.UserLogin.UserRegisterResult.ERROR;
            }
            catch (Exception ex)
            {
                return Model.UserLogin.UserRegisterResult.ERROR;
            }

            if (token == null)
                return Model.UserLogin.UserRegisterResult.ERROR;
            return Model.UserLogin.UserRegisterResult.OK;
        }

        /// <summary>
        /// Returns true when the unquoted response is "0". Any other response returns false and is
        /// passed back as validationCode. Request failures also return false.
        /// </summary>
        public bool _UsersExist(string username, out string validationCode)
        {
            validationCode = "";
            try
            {
                string result = http.getRestResponse(String.Format("api/client/Exist?username={0}", System.Net.WebUtility.UrlEncode(username)));
                if (result.Replace("\"", "") == "0")
                    return true;
                else
                {
                    validationCode = result.Replace("\"", "");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Restores the session from the keychain. A missing token or one without an access token
        /// leaves user untouched. An expired token, or forceUpdate, goes through UserRenewToken,
        /// and otherwise the stored login becomes user directly.
        /// </summary>
        public void UpdateUser(bool forceUpdate = false)
        {
            var token = GetToken();

            if (token == null)
                return;
            try
            {
                var myToken = Utils.Deserialize<UserLogin>(token);
                if (myToken.access_token == null)
                    return;

                // When the loyalty client has a card number that differs from the token's, the
                // card number is used for renewal.
                if (!string.IsNullOrWhiteSpace(LoyaltyManager?.Client?.CodCartao) && LoyaltyManager.Client.CodCartao != myToken.external_card_id)
                    myToken.external_card_id = LoyaltyManager.Client.CodCartao;

                // exp is read as seconds since 1970-01-01 and compared with local time. For
                // example, an exp of 86400 means one day after that instant.
                DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
                date = date.AddSeconds(myToken.exp);
                if (date < DateTime.Now || forceUpdate)
                    UserRenewToken(myToken.access_token, myToken.external_card_id);
                else
                    this.user = myToken;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the session and optionally the favorites. When loyalty is configured but has
        /// no client, it reports false even if a platform user exists.
        /// </summary>
        public bool UserLogin(bool forceUpdate = false, bool getFavorites = true)
        {
            if (this._favorites != null)
                this._favorites.Clear();
            UpdateUser(forceUpdate);
            if (getFavorites)
                GetFavoriteStores();
            if (LoyaltyManager != null && LoyaltyManager.Client == null)
            {
                return false;
            }
            return user != null;
        }

        /// <summary>
        /// Credentials are URL-encoded into the query. On success it saves the token, sets user and
        /// loads the profile. RegisterDevice(true) then runs UserLogin again without favorites
        /// before registering.
        /// </summary>
        public bool UserLogin(string username, string password)
        {
            string token = null;
            var url = "api/client/login?username=" + System.Net.WebUtility.UrlEncode(username) +
                "&password=" + System.Net.WebUtility.UrlEncode(password);
            try
            {
                var loggedInUser = Utils.Deserialize<UserLogin>(http.getRestResponse(url));
                token = loggedInUser.access_token;
                SaveToken(loggedInUser);

                this.user = loggedInUser;

                GetUserProfile();
                this.RegisterDevice(true);
            }
            catch (Exception ex)
            {
                return false;
            }

            return token != null;

        }

        /// <summary>
        /// Login a user using a loyalty token
        /// </summary>
        /// <param name="token">Loyalty token</param>
        /// <returns></returns>
        public bool UserLoginFromLoyalty(string token, string externalCardID = null)
        {
            // Same flow as the password login, except that the device is registered without a
            // re-login.
            var url = "api/client/loginFromLoyalty?token=" + token;
            if (!string.IsNullOrWhiteSpace(externalCardID))
                url += "&externalCardID=" + externalCardID;
            string accessToken = null;
            try
            {
                var loggedInUser = Utils.Deserialize<UserLogin>(http.getRestResponse(url));
                accessToken = loggedInUser.access_token;
                SaveToken(loggedInUser);

                this.user = loggedInUser;

                GetUserProfile();
                this.RegisterDevice(false);
            }
            catch (Exception ex)
            {
                return false;
            }

            return accessToken != null;

        }

        public bool UserResetPassword(string username)
        {
            // Returns true whenever the request does not throw. The response content is not
            // inspected.
            var url = "api/client/resetpassword?email=" + System.Net.WebUtility.UrlEncode(username);
            try
            {
                http.getRestResponse(url);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if a username is valid to create
        /// </summary>
        /// <param name="newUsername">Username</param>
        /// <param name="validationCode">Return validation code</param>
        /// <returns>True if username is valid</returns>
        public bool ValidateNewUserName(string newUsername, out string validationCode)
        {
            // A username is valid only if the loyalty card is free and no loyalty user exists for
            // it. Both calls go to LoyaltyManager.
            validationCode = "";
            if (!LoyaltyManager.CardAvailable(newUsername))
                return false;
            try
            {
                return !LoyaltyManager.UsersExist(newUsername, out validationCode, null, null, 4);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Changes the user loyalty card number
        /// </summary>
        /// <param name="newUsername">The new username is also the new user loyalty card number</param>
        /// <returns>Success of the change</returns>
        public bool ChangeUserName(string newUsername)
        {
            // A null result from ChangeCardNumber is the only failure signal checked.
            if (LoyaltyManager.ChangeCardNumber(newUsername) == null)
                return false;
            return true;
        }

        public bool UserLoginSocial(LoginMode mode, string socialId, string socialToken, string name, string email, string phone, string photo, string bundleIdentifier = null)
        {
            String resp;
            // Convenience overload that discards the raw server response.
            return UserLoginSocial(mode, socialId, socialToken, name, email, phone, photo, out resp, bundleIdentifier);
        }

        /// <summary>
        /// Optional phone, photo and bundle identifier are sent only when non-empty. resp keeps the
        /// raw response text even when a later step fails, which lets callers inspect what the
        /// server sent.
        /// </summary>
        public bool UserLoginSocial(LoginMode mode, string socialId, string socialToken, string name, string email, string phone, string photo, out string resp, string bundleIdentifier = null)
        {
            String token = null;
            var url = "api/client/ExternalLogin";
            resp = "";
            var arguments = new List<KeyValuePair<string, string>>();
            arguments.Add(new KeyValuePair<string, string>("mode", ((int)mode).ToString()));
            arguments.Add(new KeyValuePair<string, string>("id", socialId));
            arguments.Add(new KeyValuePair<string, string>("token", socialToken));
            arguments.Add(new KeyValuePair<string, string>("email", email));
            arguments.Add(new KeyValuePair<string, string>("name", name));

            if (phone != null && phone.Length > 0)
                arguments.Add(new KeyValuePair<string, string>("phone", phone));
            if (photo != null && photo.Length > 0)
                arguments.Add(new KeyValuePair<string, string>("photo", photo));
            if (!string.IsNullOrWhiteSpace(bundleIdentifier))
                arguments.Add(new KeyValuePair<string, string>("bundleIdentifier", bundleIdentifier));

            try
            {
                var content = new FormUrlEncodedContent(arguments);
                resp = http.postRestResponse(url, content, false);
                // Assigning user here also resets http's bearer token before the token is saved.
                this.user = Utils.Deserialize<UserLogin>(resp);
                token = user.access_token;
                SaveToken(user);

                this.RegisterDevice(false);
            }
            catch (Exception ex)
            {
                return false;
            }

            return token != null;
        }

        /// <summary>
        /// Order matters: the cached profile and user are cleared first (user = null clears the
        /// http token), then favorites and the loyalty session, and finally the keychain token.
        /// Only the keychain deletion result is returned.
        /// </summary>
        public bool UserLogout()
        {
            userProfile = null;
            this.user = null;
            if (this._favorites != null)
                this._favorites.Clear();
            if (LoyaltyManager != null)
                LoyaltyManager.Logout();
            return DeleteToken();
        }

        UserProfile userProfile { get; set; }
        /// <summary>
        /// Reads the backing _user, so it never triggers a keychain reload. The profile is fetched
        /// once and then cached until logout or UpdateUserProfile replaces it.
        /// </summary>
        public UserProfile GetUserProfile()
        {
            var url = "api/client";

            string response = null;
            if (this._user == null)
                return null;
            try
            {
                if (userProfile != null)
                    return userProfile;
                response = http.getRestResponse(url);
                userProfile = new UserProfile();
                userProfile = Utils.Deserialize<UserProfile>(response);
            }
            catch (Exception ex)
            {

            }

            return userProfile;
        }

        /// <summary>
        /// Requires a logged user and throws UserException otherwise. On success the cached profile
        /// is replaced with the server's version, and UserLogin(true) renews the token and reloads
        /// favorites. Any failure returns null.
        /// </summary>
        public UserProfile UpdateUserProfile(UserProfile userProfile)
        {
            var url = "api/client/update";
            if (user == null)
            {
                throw new UserException("User not found");
            }

            try
            {
                var content = new StringContent(userProfile.GetJson(), Encoding.UTF8, "application/json");

                userProfile = this.userProfile = Utils.Deserialize<UserProfile>(http.putRestResponse(url, content, false));
                UserLogin(true);
            }
            catch (Exception ex)
            {
                return null;
            }

            return userProfile;
        }

        /// <summary>
        /// Verifies if user is logged in
        /// </summary>
        public bool UserLogged
        {
            // Same rule as UserLogin(bool): with loyalty configured, a missing loyalty client
            // means not logged in, whatever the platform session says.
            get
            {
                if (LoyaltyManager != null && LoyaltyManager.Client == null)
                {
                    return false;
                }
                return user != null;
            }
        }

        public bool UserChangePassword(string oldPassword, string newPassword)
        {
            try
            {
                // Returns true when the PUT does not throw. The response body is ignored.
                var content = new StringContent(new ChangePasswordObj() { currentPassword = oldPassword, newPassword = newPassword }.Serialize(), Encoding.UTF8, "application/json");
                http.putRestResponse("api/client/changepassword", content, false);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        internal List<InboxMessage> InboxMessages { get; set; }

        /// <summary>
        /// Retrives user received messages
        /// </summary>
        /// <returns>List of user received messages</returns>
        public List<InboxMessage> GetInboxMessages(bool forceUpdate = false)
        {
            // Served from cache unless forceUpdate is set. A null result from the fetch is cached
            // as null, so the next call fetches again.
            if (InboxMessages != null && !forceUpdate)
                return InboxMessages;
            InboxMessages = InboxMessage.GetInboxMessages(this);
            return InboxMessages;
        }

        /// <summary>
        /// Adds a store to the user favorites
        /// </summary>
        /// <param name="store">Store object</param>
        /// <exception cref="RestaurantApp.UserException">When user not found</exception>
        /// <returns>Request success</returns>
        public bool AddStoreToFavorite(StoreObject store, bool forceUpdate = true)
        {
            // Throws UserException without a user. A null response or any exception gives false.
            // Success refreshes the favorites cache, forced by default.
            if (user == null)
            {
                throw new UserException("User not found");
            }

            try
            {
                if (http.postRestResponse("api/client/favoritestores/add?storeId=" + store.store.StoreID, null, false) == null)
                {
                    return false;
                }
                this.GetFavoriteStores(forceUpdate);
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the user favorite stores
        /// </summary>
        /// <returns>Store object list</returns>
        public List<StoreObject> GetFavoriteStores(bool forceUpdate = false)
        {
            // Favorites are cached per user_id. Without forceUpdate a non-empty cached list is
            // returned as is, while an empty cached list is fetched again. It returns null when no
            // user is loaded or the request fails.
            var url = "api/client/GetFavoriteStores?languageID=" + CurrentLanguage.LanguageID.ToString();
            List<StoreObject> ret = null;
            var storeResult = new StoreResult();
            if (this._user == null)
                return ret;
            if (_favorites == null)
                _favorites = new Dictionary<long, List<StoreObject>>();
            if (!forceUpdate)
                if (_favorites.TryGetValue(this._user.user_id, out ret))
                    if (ret != null && ret.Count > 0)
                        return ret;
            try
            {
                // Blocks on the async request, so this must not run on a thread that the task
                // needs to complete.
                storeResult = http.GetRestResponseAsync<StoreResult>(url).Result;
                var stores = StoreOB.Convert(this, storeResult, false);
                if (_favorites.TryGetValue(this._user.user_id, out ret))
                    _favorites[this._user.user_id] = stores;
                else
                    _favorites.Add(this._user.user_id, stores);
                return stores;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes a store from the user favorites
        /// </summary>
        /// <param name="store">Store object</param>
        /// <exception cref="RestaurantApp.UserException">When user not found</exception>
        /// <returns>Request success</returns>
        public bool DeleteFavoriteStore(StoreObject store, bool forceUpdate)
        {
            if (user == null)
            {
                throw new UserException("User not found");
            }

            try
            {
                // Mirror of AddStoreToFavorite using a DELETE request. Here the caller must say
                // whether the favorites refresh is forced.
                if (http.deleteRestResponse("api/client/favoritestores/delete?storeId=" + store.store.StoreID, null, false) == null)
                {
                    return false;
                }
                this.GetFavoriteStores(forceUpdate);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// User's submited images
        /// </summary>
        /// <returns>List of client store images</returns>
        public List<ClientStoreImage> UserGetSubmitedImages()
        {
            var url = "api/store/ClientSubmetedImages?clientId={0}";
            var ret = new List<ClientStoreImage>();
            // Without a real client (null or client_id 0) an empty list is returned and no request
            // is made.
            if (_user == null || _user.client_id == 0)
            {
                return ret;
            }
            url = string.Format(url, _user.client_id);

            try
            {
                // The response wraps the images in a "Data" array, which is extracted and
                // deserialized. Failures leave the empty list.
                ret = Utils.Deserialize<List<ClientStoreImage>>((JObject.Parse(http.getRestResponse(url))["Data"] as JArray).ToString());
            }
            catch (Exception ex)
            {
            }

            return ret;
        }

        /// <summary>
        /// User's address list
        /// </summary>
        /// <returns>List of addresses</returns>
        public List<Address> UserGetAddresses()
        {
            var url = "api/client/getAddresses";
            var ret = new List<Address>();
            if (_user == null || _user.client_id == 0)
            {
                return ret;
            }

            try
            {
                // Failures leave the empty list, so a failed request and an address-less user look
                // the same.
                ret = Utils.Deserialize<List<Address>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }

            return ret;
        }

        public Address UserAddAddress(string city, string street, string zipCode, string zipCodeCity,
                string description = null, decimal? latitude = null, decimal? longitude = null)
        {
            var postJson = new JObject();
            postJson.Add("City", city ?? "");
            // Description is added only when given. Null city, street and zip fields are sent as
            // empty strings.
            if (description != null)
                postJson.Add("Description", description);
            postJson.Add("Street", street ?? "");
            postJson.Add("ZipCode", zipCode ?? "");
            postJson.Add("ZipCodeCity", zipCodeCity ?? "");
            var postData = postJson.ToString(Formatting.None);

            try
            {
                var content = new StringContent(postData, Encoding.UTF8, "application/json");
                return Utils.Deserialize<Address>(http.postRestResponse("api/client/addAddress", content, false));

            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Retreives the logged in user ratings
        /// </summary>
        /// <returns>List of ratings</returns>
        public List<Rating> GetUserRatings()
        {
            if (this.user == null)
                return new List<Rating>();
            // Returns an empty list without a request when nobody is logged in.
            return Rating.GetRatings(this, 3, this.user.client_id);
        }

        public bool ForgetClient()
        {
            try
            {
                // The loyalty side is forgotten first. A null response from the platform call then
                // gives false.
                if (LoyaltyManager != null)
                    LoyaltyManager.ForgetClient();
                if (http.postRestResponse("api/client/forgetClient", null, false) == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        public bool UploadUserPhoto(byte[] photoBytes)
        {
            // Requires a profile already loaded by GetUserProfile. The uploaded path is stored on
            // that profile and saved through UpdateUserProfile, which also renews the token.
            if (userProfile == null)
                return false;
            try
            {
                var path = HTTPUtils.UploadPhoto(photoBytes, this.user.client_id);
                if (string.IsNullOrWhiteSpace(path))
                    return false;

                var profile = this.userProfile;
                profile.Image = path;
                if (this.UpdateUserProfile(profile) == null)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public Reservation.ReservationResult NewReservation(Model.StoreObject store, string name, DateTime date, short people, string notes, string phone)
        {
            return Reservation.NewReservation(this, store, name, date, people, notes, phone);
        }

        public List<Reservation> GetReservations(long? reservationId = null, DateTime? sinceDate = null)
        {
            return Reservation.GetReservations(this, reservationId, sinceDate);
        }

        public bool CancelReservation(long reservationId)
        {
            return Reservation.CancelReservation(this, reservationId);
        }

        public List<DateTime> GetReservationFreeSlots(long storeID, DateTime startDate, DateTime endDate, short peopleToAdd, short? reservationType = null)
        {
            // Dates are sent as yyyy-MM-dd, so only the day parts of startDate and endDate matter.
            // reservationType is appended only when given.
            var url = string.Format("api/reservation/GetFreeSlots?storeID={0}&startDate={1}&endDate={2}&peopleToAdd={3}",
                storeID, startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), peopleToAdd);
            if (reservationType != null)
                url += string.Format("&reservationType={0}", reservationType);

            try
            {
                return Utils.Deserialize<List<DateTime>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Re-registers the device using the values last saved in the keychain.
        /// </summary>
        private void RegisterDevice(bool userLogin = false)
        {
            RegisterDevice(GetDevicePlatform(), GetUUID(), GetFCMToken(), GetDeviceName(), GetDeviceModel(), userLogin);
        }
        /// <summary>
        /// Optionally refreshes the session, then settles the device UID, stores the device data in
        /// the keychain, keeps DeviceUID in memory and posts the registration. A logged user's
        /// client ID is included. Request failures are only logged.
        /// </summary>
        public void RegisterDevice(PlatformEnum platform, string deviceUID, string FCMToken, string deviceName, string deviceModel, bool userLogin = true)
        {
            var arguments = new List<KeyValuePair<string, string>>();
            if (userLogin)
                UserLogin(false, false);

            var uuid = GetUUID();
            // Skips the call when a UUID is stored, the FCM token is unchanged and nobody is
            // logged in, because there is nothing new to send. Calls from the private overload
            // always pass the stored FCM token.
            if (uuid != null && FCMToken != null && FCMToken == GetFCMToken() && user == null)
                return;

            // On Android, a missing UUID or one shorter than 20 characters is replaced by a new
            // GUID.
            if(platform == PlatformEnum.Android)
            {
                if (String.IsNullOrWhiteSpace(uuid) || uuid.Length < 20)
                    uuid = Guid.NewGuid().ToString();
            }

            // A stored or generated UUID takes precedence over the deviceUID argument.
            if (!String.IsNullOrEmpty(uuid))
                deviceUID = uuid;

            SaveDeviceInfo((int)platform, deviceUID, FCMToken, deviceName, deviceModel);

            DeviceUID = deviceUID;

            arguments.Add(new KeyValuePair<string, string>("platformId", ((int)platform).ToString()));
            arguments.Add(new KeyValuePair<string, string>("deviceUID", deviceUID));
            arguments.Add(new KeyValuePair<string, string>("FCMToken", FCMToken));

            if (user != null)
                arguments.Add(new KeyValuePair<string, string>("clientId", user.client_id.ToString()));
            if (deviceName != null)
                arguments.Add(new KeyValuePair<string, string>("deviceName", deviceName));
            if (deviceModel != null)
                arguments.Add(new KeyValuePair<string, string>("deviceModel", deviceModel));
            try
            {
                var content = new FormUrlEncodedContent(arguments);
                http.postRestResponse("api/device/register", content, false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Creates a cart
        /// </summary>
        /// <param name="storeId">St. ID of the store</param>
        /// <param name="isKiosk">If the cart is being created by the kiosk</param>
        /// <exception cref="System.NullReferenceException" />    
        public void CreateCart(long storeId, bool isKiosk = false)
        {
            // Creates the cart on first use. A cart bound to another store throws, while a cart
            // whose store is 0 is bound to storeId. IsKiosk is overwritten on every call.
            if (CurrentCart == null)
                currentCart = new Cart(storeId, this);
            if (CurrentCart.StoreId != 0 && CurrentCart.StoreId != storeId)
                throw new Exception("invalid Store for this cart");
            if (CurrentCart.StoreId == 0)
                currentCart.StoreId = storeId;
            currentCart.IsKiosk = isKiosk;
        }

        /// <summary>
        /// Deletes the current Cart data (Table selection, DeliveryType, PaymentMethod) 
        /// and starts a new one for a given store
        /// </summary>
        /// <param name="storeId">ID of the store on which the purchase will take place</param>
        public void DeleteCart(long storeId)
        {
            // Cleans the existing cart in place and does nothing when there is none.
            currentCart?.Clean();
        }

        /// <summary>
        /// Retrieves a single transaction
        /// </summary>
        /// <param name="transactionID">The order id to retrieve</param>
        /// <param name="paymentidentifier">The payment identifier to retrieve</param>
        /// <exception cref="RestaurantApp.UserException">When user not found</exception>
        /// <returns>Transaction object</returns>
        public Transaction GetTransaction(long transactionID, string paymentidentifier = null)
        {
            // The payment identifier, when present, goes into the same query. Without a user the
            // method throws, and a failed request returns null.
            var url = "";
            if (string.IsNullOrEmpty(paymentidentifier))
                url = "api/transaction/get?transactionID=" + transactionID.ToString();
            else
                url = string.Format("api/transaction/get?transactionID={0}&paymentidentifier={1}", transactionID, paymentidentifier);

            if (user == null)
            {
                throw new UserException("User not found");
            }

            try
            {
                return Utils.Deserialize<Transaction>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Retrieves the transaction history for the user
        /// </summary>
        /// <param name="localID">The offline unique identifier</param>
        /// <param name="storeID">St. store ID</param>
        /// <param name="statusID">The transaction status ID</param>
        /// <param name="count">Number of rows to be returned. Default 20</param>
        /// <exception cref="RestaurantApp.UserException">When user not found</exception>
        /// <returns>List of transactions</returns>
        public List<Transaction> GetTransactionsHistory(long? transactionID = null, Guid? localID = null, long? storeID = null, short? statusID = null, int? count = null)
        {
            // Requires a user. The optional filters are appended in a fixed order, and the result
            // is sorted newest first. A failed request returns null instead of the empty list.
            var ret = new List<Transaction>();
            var url = "api/transaction/history";

            if (user == null)
            {
                throw new UserException("User not found");
            }

            if (transactionID != null && transactionID.Value > 0)
                url += "?transactionId=" + transactionID.ToString();

            if (localID != null)
            {
                // The first parameter gets '?' and later ones '&', decided by whether the URL
                // still ends with "history". For example, storeID 5 and count 10 give
                // "api/transaction/history?storeID=5&count=10".
                if (url.EndsWith("history"))
                    url += "?localAppId=" + localID.ToString();
                else
                    url += "&localAppId=" + localID.ToString();
            }
            if (storeID != null)
            {
                if (url.EndsWith("history"))
                    url += "?storeID=" + storeID.ToString();
                else
                    url += "&storeID=" + storeID.ToString();
            }
            if (statusID != null)
            {
                if (url.EndsWith("history"))
                    url += "?statusID=" + statusID.ToString();
                else
                    url += "&statusID=" + statusID.ToString();
            }

            if (count != null)
            {
                if (url.EndsWith("history"))
                    url += "?count=" + count.ToString();
                else
                    url += "&count=" + count.ToString();
            }

            try
            {
                ret = Utils.Deserialize<List<Transaction>>(http.getRestResponse(url));
                ret = ret.OrderByDescending(x => x.Transaction_Date).ToList();
            }
            catch (Exception ex)
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Copies all the items of one transaction to the cart
        /// </summary>
        /// <param name="order">St. transaction</param>
        /// <returns>Request sucess</returns>
        public bool CopyTransactionToCart(Transaction order)
        {
            // Fails when CreateCart throws, for example when the open cart belongs to another
            // store. Each ordered product is looked up in the store's products and added with its
            // ordered quantity.
            try
            {
                CreateCart(order.StoreID);

                List<SectionProductObject> warningProducts;
                string warning;
                var storeProducts = GetProducts(CurrentCart.Store);
                foreach (var product in order.Products)
                {
                    CurrentCart.Add(storeProducts.FirstOrDefault(query => query.product.ProductID == product.ProductId), (int)product.Quantity, out warningProducts, out warning, null, null, false);
                }
            }
            catch
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Returns the advertising for the iOS and Android app
        /// </summary>
        /// <returns>Advertising Object</returns>
        public Advertising GetAdvertisingForApp()
        {
            // Blocks on GetAdvertising. It picks the first advert with no brand, company or
            // shopping in the current language, or null.
            return GetAdvertising().Result.Where(x => x.BrandId == null && x.CompanyId == null && x.ShoppingId == null && x.LanguageId == CurrentLanguage.LanguageID).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first advert for the shopping or null. The Remove call works on the filtered
        /// copy, not on the cached list.
        /// </summary>
        public async Task<Advertising> GetAdvertisingForShopping(long shoppingId)
        {
            List<Advertising> ads = null;
            Advertising ad = null;
            ads = await this.GetAdvertising();
            ads = ads.Where(x => x.ShoppingId == shoppingId).ToList();
            if (ads != null && ads.Count > 0)
            {
                ad = ads[0];
                ads.Remove(ad);
                return ad;
            }
            return null;
        }

        /// <summary>
        /// All adverts are cached under key 0 on first fetch. Since ClearCache() never clears
        /// _ADVERTISING_, they stay until the instance is discarded.
        /// </summary>
        public async Task<List<Advertising>> GetAdvertising()
        {
            if (this._ADVERTISING_.Count > 0)
            {
                return this._ADVERTISING_[0];
            }
            else
            {
                var adverts = await Advertising.GetAll(this);
                this._ADVERTISING_.Add(0, adverts);

                return this._ADVERTISING_[0];
            }
        }

        /// <summary>
        /// Activates a shopping code and add it to current client
        /// </summary>
        /// <param name="code">Shopping card code</param>
        /// <returns>Success of request</returns>
        public bool ActivateShoppingCode(string code)
        {
            // On success the token is renewed, because UpdateUser(true) fetches a fresh login.
            try
            {
                this.http.postRestResponse("api/client/logistic/activatecode/" + code, null, false);
                UpdateUser(true);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs in an employee with the purpose to show specific store
        /// </summary>
        /// <param name="username">E-Mail</param>
        /// <param name="password">Password</param>
        /// <returns>Success of the login</returns>
        public bool EmployeeLogin(string username, string password)
        {
            // Credentials are URL-encoded into the query. A null deserialization result returns
            // false. On success the token is saved under the shared key and put on http.
            var url = "api/employee/Login?username=" + System.Net.WebUtility.UrlEncode(username) + "&password=" + System.Net.WebUtility.UrlEncode(password);
            try
            {
                var response = http.getRestResponse(url);
                userLoginEmployee = Utils.Deserialize<UserLoginEmployee>(response);
                if (userLoginEmployee != null)
                {
                    SaveToken(userLoginEmployee);
                    // The token is cleared first and then set to the employee token, replacing any
                    // client session on http.
                    this.http.Reset(null);
                    this.http.Reset(userLoginEmployee.access_token);
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Gets all stores of a employee
        /// </summary>
        /// <returns></returns>
        public List<StoreObject> GetEmployeeStores()
        {
            return StoreOB.GetEmployeeStores(this);
        }

        /// <summary>
        /// Common payment step used by the PayWith methods. Payment codes 4 and 5 are refused
        /// locally with PaymentFailed before any request. Any exception, including one raised while
        /// parsing the reply, becomes StoreCommunicationFailure.
        /// </summary>
        private OrderResponse Pay(NewTransactionPayModel payModel)
        {
            try
            {
                if (payModel.PaymentCode == 4 || payModel.PaymentCode == 5)
                {
                    return new OrderResponse() { Result = Cart.ValidationResult.PaymentFailed };
                }
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(payModel), Encoding.UTF8, "application/json");
                return ParseOrderResponse(http.postRestResponse("api/transaction/pay", content, false));
            }
            catch (Exception ex)
            {
                return new OrderResponse() { Result = Cart.ValidationResult.StoreCommunicationFailure };
            }
        }

        /// <summary>
        /// Callback, ShortTransactionId, Token and WinRestProcessID are optional. TransactionId,
        /// TransactionPaymentId, ExternalAccumulator and LoyaltyToken are read with the indexer, so
        /// if one is absent the ToString call throws. A successful parse always reports Result OK.
        /// </summary>
        public static OrderResponse ParseOrderResponse(string response)
        {
            var json = JObject.Parse(response);

            long winRestProcessId;
            string callback = null;
            JToken jTokenCallback;
            if (json.TryGetValue("Callback", out jTokenCallback))
                callback = ((JValue)jTokenCallback).ToString();

            string shortTransactionID = null;
            JToken jTokenShortTransactionID;
            if (json.TryGetValue("ShortTransactionId", out jTokenShortTransactionID))
                shortTransactionID = ((JValue)jTokenShortTransactionID).ToString();

            string token = null;
            JToken jTokenToken;
            if (json.TryGetValue("Token", out jTokenToken))
                token = ((JValue)jTokenToken).ToString();

            long? wrProcessId = null;
            JToken jTokenProc;
            if (json.TryGetValue("WinRestProcessID", out jTokenProc))
            {
                // A WinRestProcessID that is not a number leaves the field null instead of
                // failing.
                if (long.TryParse(((JValue)jTokenProc).ToString(), out winRestProcessId))
                    wrProcessId = winRestProcessId;
            }
            long transactionID;
            // Numeric IDs that do not parse become 0 rather than raising an error.
            long.TryParse(((JValue)json["TransactionId"]).ToString(), out transactionID);
            long transactionPaymentID;
            long.TryParse(((JValue)json["TransactionPaymentId"]).ToString(), out transactionPaymentID);
            return new OrderResponse()
            {
                Callback = callback,
                TransactionID = transactionID,
                ExternalAccumulator = ((JValue)json["ExternalAccumulator"]).ToString(),
                ShortTransactionID = shortTransactionID,
                TransactionPaymentID = transactionPaymentID,
                Token = token,
                LoyaltyToken = ((JValue)json["LoyaltyToken"]).ToString(),
                WinRestProcessID = wrProcessId,
                Result = Cart.ValidationResult.OK
            };
        }
        /// <summary>
        /// Asks the server once for the payment state. It returns success when paid, rejected for
        /// REJECTED or CANCELED, and wait in every other case, including failures. Callers poll it
        /// until it stops returning wait.
        /// </summary>
        public Cart.PaymentResult GetPaymentConfirmation(long transactionID, PaymentMethodStore paymentMethodStore, DateTime? cardExpiryDate = null)
        {
            var url = string.Format("api/transaction/payment/get?transactionId={0}", transactionID);

            // Works on a clone of http built with Clone(120) instead of the shared client.
            var http_panding = this.http.Clone(120);
            string token = null;
            try
            {
                var response = JObject.Parse(http_panding.getRestResponse(url));
                string paid = ((JValue)response["Paid"]).ToString();
                string latestResultCode = ((JValue)response["LatestResultCode"]).ToString();
                string shortTransactionId = ((JValue)response["ShortTransactionId"]).ToString();
                JToken jToken;
                if (response.TryGetValue("Token", out jToken))
                    token = ((JValue)jToken).ToString();

                // Paid is a JSON boolean, which JValue renders as "True". On success, a returned
                // token is saved as a card first, and then the stored accumulator token and
                // process ID are deleted.
                if (paid == "True")
                {
                    if (!String.IsNullOrEmpty(token))
                    {
                        try
                        {
                            // Cards saved here have no Description, so GetCreditCards hides them
                            // while PayWithSIBS reuses them. Without an expiry date they get a
                            // far-future one so they never count as expired.
                            var card = new CreditCard
                            {
                                StoreId = paymentMethodStore.StoreId,
                                Description = null,
                                CustomerId = token,
                                SourceId = "",
                                ExpireDate = cardExpiryDate ?? new DateTime(2099, 01, 01),
                                BankEntity = paymentMethodStore.ExternalAPIKey
                            };
                            this.SaveCard(card, paymentMethodStore.ExternalAPIKey);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    this.DeleteAccumulatorToken();
                    this.DeleteWinRestProcessID();
                    return Cart.PaymentResult.success;
                }
                else
                if (latestResultCode == "REJECTED" || latestResultCode == "CANCELED")
                    return Cart.PaymentResult.rejected;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return Cart.PaymentResult.wait;
        }

        /// <summary>
        /// Makes a payment in a store that uses Stripe
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="creditCard">The credit card used for the payment</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWithStripe(PaymentMethodStore paymentMethodStore, CreditCard creditCard, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            // A null card fails at once. Otherwise the token is sent as "CustomerId&SourceId".
            if (creditCard == null)
                return new OrderResponse() { Result = Cart.ValidationResult.PaymentFailed };
            return PayWithStripe(paymentMethodStore, creditCard.CustomerId + "&" + creditCard.SourceId, orderDateTime, false, null, null, null, taxNumber, clientName, clientAddress);
        }
        /// <summary>
        /// Makes a payment in a store that uses Stripe
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="token">The token used for payment</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="saveCard">If the user wants to save the card</param>
        /// <param name="cardDescription">The description for the saved card</param>
        /// <param name="year">The expirity year of the card</param>
        /// <param name="month">The expirity month of the card</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWithStripe(PaymentMethodStore paymentMethodStore, string token, DateTime orderDateTime, bool saveCard, string cardDescription, int? year, int? month, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            // Saving is requested by appending a suffix. For example, "cus1&src1" becomes
            // "cus1&src1&SaveCard".
            if (saveCard)
                token += "&SaveCard";

            // The shared Pay model is used with DeliveryType 4, the current QR accumulator token
            // and the device UID.
            var response = Pay(new NewTransactionPayModel
            {
                AccumulatorToken = this.QRCode,
                DeviceUID = this.DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = 4,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = token,
            });

            if (response.Result != Cart.ValidationResult.OK)
                return response;

            // A single confirmation check decides the outcome. Anything other than success,
            // including wait, is reported as PaymentFailed.
            if (GetPaymentConfirmation(response.TransactionID, paymentMethodStore) == Cart.PaymentResult.success)
            {
                try
                {
                    if (saveCard)
                    {
                        if (response.Token != null)
                        {
                            // The server token is split on '&' into customer and source parts. The
                            // expiry is the first day of the month after the given year and month,
                            // so month 12 of a year becomes 1 January of the next year. GetCards
                            // then keeps the card through the whole stated month. A null year or
                            // month throws into the catch below and the card is not saved.
                            var creditCard = new CreditCard
                            {
                                StoreId = paymentMethodStore.StoreId,
                                Description = cardDescription,
                                CustomerId = response.Token.Split('&')[0],
                                SourceId = response.Token.Split('&')[1],
                                ExpireDate = new DateTime((int)year, (int)month, 1).AddMonths(1),
                                BankEntity = paymentMethodStore.ExternalAPI
                            };
                            this.SaveCard(creditCard, paymentMethodStore.ExternalAPI);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
                response.Result = Cart.ValidationResult.OK;
            }
            else
            {
                response.Result = Cart.ValidationResult.PaymentFailed;
            }
            return response;
        }

        /// <summary>
        /// Makes a payment in a store that uses SIBS
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWithSIBS(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            string paypalTokens = null;
            // Expired cards of this entity are deleted first, so only live tokens are sent.
            this.DeleteAllCards(paymentMethodStore.ExternalAPIKey, true);
            // Only the description-less cards of this entity, the ones saved automatically after
            // earlier payments, are sent as a comma-separated list of customer IDs.
            var cards = this.GetCards(paymentMethodStore.ExternalAPIKey).Where(query => query.BankEntity == paymentMethodStore.ExternalAPIKey && String.IsNullOrEmpty(query.Description)).ToList();
            if (cards != null && cards.Count > 0)
                paypalTokens = string.Join(",", cards.Select(query => query.CustomerId));

            return Pay(new NewTransactionPayModel
            {
                AccumulatorToken = this.QRCode,
                DeviceUID = this.DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = 4,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = paypalTokens,
            });
        }
        /// <summary>
        /// Get the result of a SIBS payment
        /// </summary>
        /// <param name="transactionID">Transaction ID</param>
        /// <returns>Result of the tansaction</returns>
        public Cart.ValidationResult GetSIBSConfirmation(long transactionID, PaymentMethodStore paymentMethodStore, DateTime? cardExpiryDate = null)
        {
            // Wraps one GetPaymentConfirmation check. Both wait and rejected become PaymentFailed.
            if (GetPaymentConfirmation(transactionID, paymentMethodStore, cardExpiryDate) == Cart.PaymentResult.success)
                return Cart.ValidationResult.OK;
            else
                return Cart.ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Makes a payment in a store that uses SEQR
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWithSeqr(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            var response = Pay(new NewTransactionPayModel
            {
                AccumulatorToken = this.QRCode,
                DeviceUID = this.DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = 4,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
            });

            // The replacement is case-sensitive, so only the uppercase "HTTP" in the callback
            // becomes "seqr".
            response.Callback = response.Callback?.Replace("HTTP", "seqr");

            return response;
        }

        /// <summary>
        /// Get the result of a SEQR payment
        /// </summary>
        /// <param name="transactionID">Transaction ID</param>
        /// <returns>Result of the tansaction</returns>
        public Cart.ValidationResult GetSeqrConfirmation(long transactionID, PaymentMethodStore paymentMethodStore)
        {
            if (GetPaymentConfirmation(transactionID, paymentMethodStore) == Cart.PaymentResult.success)
                return Cart.ValidationResult.OK;
            else
                return Cart.ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Get MBWay token before placing the order
        /// </summary>
        /// <param name="storeID">Store ID</param>
        /// <param name="phone">Phone number</param>
        /// <returns>the order token</returns>
        public string GetMBWayToken(long storeID, string phone, out decimal newTotal, out string description)
        {
            // Phone is URL-encoded, and the current QRCode goes in as the accumulator token.
            var url = string.Format(
                "api/transaction/GetMBWayTokenWihtPromotion?storeId={0}&phone={1}&accumulatorToken={2}",
                storeID, System.Net.WebUtility.UrlEncode(phone), this.QRCode);
            // The out values stay 0 and empty when the request fails or returns null. The return
            // value is then null.
            newTotal = 0.0M;
            description = "";
            try
            {
                var json = http.getRestResponse(url);
                if (json != null)
                {
                    MBWayToken MBWay = Utils.Deserialize<MBWayToken>(json);
                    newTotal = MBWay.NewTotal;
                    description = MBWay.Description;
                    return MBWay.Token;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Makes a payment in a store that uses MBWAY (Portugal)
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="phone">The user phone number</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWithMBWay(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string phone, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            return PayWithMBWay(paymentMethodStore, orderDateTime, phone, null, null, null, taxNumber, clientName, clientAddress);
        }

        /// <summary>
        /// Makes a payment in a store that uses MBWAY (Portugal)
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="phone">The user phone number</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWithMBWay(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string phone, DateTime? mbWayDateTime, string usertoken, string purchaseToken, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            // The token is the bare phone unless a full token set is given, which produces
            // "usertoken#purchasetoken#ticks#utcTime#phone". MBWAY_DPG methods without that set
            // send "phone#servertoserver#".
            string token = phone;
            if (mbWayDateTime != null && !string.IsNullOrWhiteSpace(usertoken) && !string.IsNullOrWhiteSpace(purchaseToken))
                token = string.Format("{0}#{1}#{2}#{3}#{4}", usertoken, purchaseToken, mbWayDateTime.Value.Ticks, mbWayDateTime.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"), phone);
            else if (paymentMethodStore.MethodType == PaymentMethodStore.PayMethodType.MBWAY_DPG)
                token = phone + "#servertoserver#";

            var response = Pay(new NewTransactionPayModel
            {
                AccumulatorToken = this.QRCode,
                DeviceUID = this.DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = 4,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = token
            });

            if (response.Result != Cart.ValidationResult.OK)
                return response;

            if (GetPaymentConfirmation(response.TransactionID, paymentMethodStore) == Cart.PaymentResult.success)
            {
                response.Result = Cart.ValidationResult.OK;
            }
            else
            {
                response.Result = Cart.ValidationResult.PaymentFailed;
            }
            return response;
        }

        /// <summary>
        /// Get PayPal link for payment
        /// </summary>
        /// <param name="storeID">Store ID</param>
        /// <returns>The PayPal link</returns>
        public string GetPayPalURL(long storeID)
        {
            var url = string.Format("api/transaction/getpaypalurl?storeID={0}", storeID);
            string ret = null;
            try
            {
                ret = http.getRestResponse(url);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            // The URL comes back as a JSON string, so surrounding quotes are stripped. It is null
            // on failure.
            return ret != null ? ret.Replace("\"", "") : ret;
        }

        /// <summary>
        /// Makes a payment in the application Alticepay
        /// </summary>
        /// <param name="paymentMethodStore">St. store object.</param>
        /// <param name="taxNumber">The NIF for the invoice.</param>
        /// <param name="clientName">The client name for the invoice.</param>
        /// <param name="clientAddress">The client address for the invoice.</param>
        /// <returns>Request result and transaction information</returns>
        public OrderResponse PayWithAlticePay(PaymentMethodStore paymentMethodStore, CreditCard card, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null, int? accumulatorNumber = null)
        {
            // The card's CustomerId is the payment token, and accumulatorNumber is passed as
            // WinrestAccumulator. Unlike other flows, no confirmation is checked here.
            return Pay(new NewTransactionPayModel
            {
                AccumulatorToken = this.QRCode,
                DeviceUID = this.DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = 4,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = card.CustomerId,
                WinrestAccumulator = accumulatorNumber
            });
        }

        /// <summary>
        /// Get the result of a AlticePay payment
        /// </summary>
        /// <param name="transactionID">Transaction ID</param>
        /// <returns>Result of the tansaction</returns>
        public Cart.ValidationResult GetAlticePayConfirmation(long transactionID, PaymentMethodStore paymentMethodStore)
        {
            if (GetPaymentConfirmation(transactionID, paymentMethodStore) == Cart.PaymentResult.success)
                return Cart.ValidationResult.OK;
            else
                return Cart.ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Confirm a first payment with AlticePay url token
        /// </summary>
        /// <param name="card">The alticepay card token</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public string PayAlticePayToken(CreditCard card, string token)
        {
            string url = null;
            // Returns the Callback from the response, null when it is missing, and null when the
            // request fails.
            var url_service = string.Format("api/transaction/payment/payAlticePayToken?token={0}&tokenCard={1}", token, card.CustomerId);
            try
            {
                var response = JObject.Parse(http.postRestResponse(url_service, null, false));
                try
                {
                    url = ((JValue)response["Callback"]).ToString();
                }
                catch { }
                return url;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makes a payment in a store that uses 360City
        /// </summary>
        /// <param name="paymentMethodStore">Payment store object</param>
        /// <param name="phone">The user phone number</param>
        /// <param name="taxNumber">The NIF for the invoice</param>
        /// <param name="clientName">The client name for the invoice</param>
        /// <param name="clientAddress">The client address for the invoice</param>
        /// <returns>Response containing the transaction ID and result of the request</returns>
        public OrderResponse PayWith360City(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string phone, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            // The phone number is the token. As in the other flows, one confirmation check decides
            // between OK and PaymentFailed.
            var response = Pay(new NewTransactionPayModel
            {
                AccumulatorToken = this.QRCode,
                DeviceUID = this.DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = 4,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = phone
            });

            if (response.Result != Cart.ValidationResult.OK)
                return response;

            if (GetPaymentConfirmation(response.TransactionID, paymentMethodStore) == Cart.PaymentResult.success)
            {
                response.Result = Cart.ValidationResult.OK;
            }
            else
            {
                response.Result = Cart.ValidationResult.PaymentFailed;
            }
            return response;
        }

        /// <summary>
        /// Save a payment card to the phone
        /// </summary>
        /// <param name="card">The card object</param>
        /// <param name="bankEntity">The bank entity</param>
        public void SaveCard(CreditCard card, string bankEntity)
        {
            // The duplicate check only looks at non-expired cards of bankEntity with the same
            // CustomerId, while the card is appended to the full stored list.
            var cards = GetCards();

            if (GetCards(bankEntity).Any(c => c.CustomerId == card.CustomerId))
                return;

            cards.Add(card);

            KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize<List<CreditCard>>(cards));
        }

        /// <summary>
        /// Save a payment card to the phone
        /// </summary>
        /// <param name="cards">The card object</param>
        public void SaveCard(List<CreditCard> cards)
        {
            // Replaces the whole stored list with the given cards.
            KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize<List<CreditCard>>(cards));
        }

        /// <summary>
        /// Saved payment cards
        /// </summary>
        /// <returns></returns>
        internal List<CreditCard> GetCards(string bankEntity = null)
        {
            try
            {
                // A missing key gives an empty list. With a bankEntity, only that entity's cards
                // that have not expired yet are returned.
                var cards = Utils.Deserialize<List<CreditCard>>(KeyChainUtils.GetKey("CREDITCARD")) ?? new List<CreditCard>();
                if (bankEntity != null)
                    cards = cards.Where(query => query.BankEntity == bankEntity && query.ExpireDate > DateTime.Now).ToList();
                return cards;
            }
            catch (Exception ex)
            {
                return new List<CreditCard>();
            }
        }

        /// <summary>
        /// Saved payment cards
        /// </summary>
        /// <returns></returns>
        public List<CreditCard> GetCreditCards(string bankEntity = null)
        {
            try
            {
                // Only cards with a Description, the ones the user chose to save, are exposed.
                // Tokens saved automatically after payments stay hidden.
                return this.GetCards(bankEntity).Where(query => !string.IsNullOrEmpty(query.Description)).ToList();
            }
            catch (Exception ex)
            {
                return new List<CreditCard>();
            }
        }

        /// <summary>
        /// Deletes saved payment cards
        /// </summary>
        public void DeleteAllCards(string bankEntity = null, bool expiredOnly = false)
        {
            // Four cases. With no arguments, the stored list is replaced by an empty one. With an
            // entity only, all of its cards are removed. With expiredOnly only, expired cards of
            // every entity are removed. With both, only that entity's expired cards are removed.
            try
            {
                var cards = new List<CreditCard>();
                if (!string.IsNullOrWhiteSpace(bankEntity) || expiredOnly)
                    cards = GetCards();
                if (!string.IsNullOrWhiteSpace(bankEntity))
                {
                    if (expiredOnly)
                        cards = cards.Where(query => query.BankEntity != bankEntity || (query.BankEntity == bankEntity && query.ExpireDate > DateTime.Now)).ToList();
                    else
                        cards = cards.Where(query => query.BankEntity != bankEntity).ToList();
                }
                else if (expiredOnly)
                    cards = cards.Where(query => query.ExpireDate > DateTime.Now).ToList();

                KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize<List<CreditCard>>(cards));
            }
            catch (Exception ex)
            {

            }
        }

        public void DeleteCard(CreditCard card, long storeId)
        {
            var cards = GetCards();

            // Removes the first stored card with the same CustomerId. An unknown card leaves
            // storage untouched.
            if (!cards.Any(c => c.CustomerId == card.CustomerId))
                return;

            var card_rem = cards.FirstOrDefault(query => query.CustomerId == card.CustomerId);
            if (card_rem == null)
                return;
            cards.Remove(card_rem);

            KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize<List<CreditCard>>(cards));
        }

        /// <summary>
        /// Get saved PayPal tokens
        /// </summary>
        /// <returns></returns>
        public List<PayPalToken> GetPayPalTokens(long? storeID = null)
        {
            try
            {
                // A missing key gives an empty list. A storeID narrows the result to that store's
                // tokens.
                var tokens = Utils.Deserialize<List<PayPalToken>>(KeyChainUtils.GetKey("PAYPAL")) ?? new List<PayPalToken>();
                if (storeID != null)
                    tokens = tokens.Where(query => query.StoreID == storeID).ToList();
                return tokens;
            }
            catch (Exception ex)
            {
                return new List<PayPalToken>();
            }
        }

        /// <summary>
        /// Save a PayPal token
        /// </summary>
        /// <param name="payPalToken">The PayPal token</param>
        /// <param name="storeID">Store ID</param>
        public void SavePayPalToken(PayPalToken payPalToken, long storeID)
        {
            // The duplicate check is per store and token value, while the token is appended to the
            // full list.
            var payPalTokens = GetPayPalTokens();

            if (GetPayPalTokens(storeID).Any(c => c.Token == payPalToken.Token))
                return;

            payPalTokens.Add(payPalToken);

            KeyChainUtils.SetKey("PAYPAL", Utils.Serialize<List<PayPalToken>>(payPalTokens));
        }

        /// <summary>
        /// Get default payment method type
        /// </summary>
        /// <returns>The default payment type</returns>
        public PaymentMethodStore.PayMethodType GetDefaultPayMethodType()
        {
            try
            {
                // A missing or unreadable value falls back to the enum's default.
                return Utils.Deserialize<PaymentMethodStore.PayMethodType>(KeyChainUtils.GetKey("DEFAULTPAYMETHODTYPE"));
            }
            catch (Exception ex)
            {
                return default(PaymentMethodStore.PayMethodType);
            }
        }

        /// <summary>
        /// Set default payment method type
        /// </summary>
        /// <param name="payMethodType"></param>
        public void SetDefaultPayMethodType(PaymentMethodStore.PayMethodType payMethodType)
        {
            KeyChainUtils.SetKey("DEFAULTPAYMETHODTYPE", Utils.Serialize<PaymentMethodStore.PayMethodType>(payMethodType));
        }

        /// <summary>
        /// Save accumulator token
        /// </summary>
        /// <param name="accumulatorToken">The accumulator token</param>
        public void SaveAccumulatorToken(string accumulatorToken = null)
        {
            // With no argument, the token read from the current table QR code is saved.
            if (string.IsNullOrWhiteSpace(accumulatorToken))
                accumulatorToken = this.QRCode;
            KeyChainUtils.SetKey("ACCUMULATOR_TOKEN", accumulatorToken);
        }
        /// <summary>
        /// Save WinRest process ID
        /// </summary>
        /// <param name="winRestProcessID">The idenitifier of a winrest process</param>
        public void SaveWinRestProcessID(long winRestProcessID)
        {
            KeyChainUtils.SetKey("WINREST_PROCESS_ID", winRestProcessID.ToString());
        }
        /// <summary>
        /// Get accumulator token
        /// </summary>
        /// <returns>The accumulator token</returns>
        public string GetAccumulatorToken()
        {
            try
            {
                // Reading also restores QRCode from the keychain, so later payments reuse the
                // saved accumulator.
                var accumulatorToken = KeyChainUtils.GetKey("ACCUMULATOR_TOKEN");
                if (!string.IsNullOrWhiteSpace(accumulatorToken))
                    this.QRCode = accumulatorToken;
                return accumulatorToken;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Get WinRest process ID
        /// </summary>
        /// <returns>The idenitifier of a winrest process</returns>
        public long? GetWinRestProcessID()
        {
            try
            {
                long winRestProcessID = 0;
                // Null when nothing is stored or the stored text is not a number.
                if (long.TryParse(KeyChainUtils.GetKey("WINREST_PROCESS_ID"), out winRestProcessID))
                    return winRestProcessID;
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Deletes the saved accumulator token
        /// </summary>
        public void DeleteAccumulatorToken()
        {
            KeyChainUtils.DeleteKey("ACCUMULATOR_TOKEN");
        }
        /// <summary>
        /// Deletes the saved WinRest process ID
        /// </summary>
        public void DeleteWinRestProcessID()
        {
            KeyChainUtils.DeleteKey("WINREST_PROCESS_ID");
        }

        /// <summary>
        /// Get QueueZones for a store
        /// </summary>
        /// <param name="storeID">Store ID</param>
        /// <param name="languageID">Language ID</param>
        /// <returns></returns>
        public IEnumerable<QueueZone> GetQueueZones(long storeID, int languageID = 1)
        {
            // Returns null on failure, so callers must tell null apart from an empty zone list.
            var url = string.Format("api/QueueManagement/GetZones?storeID={0}&languageID={1}", storeID, languageID);
            try
            {
                var data = http.getRestResponse(url);

                return Utils.Deserialize<IEnumerable<QueueZone>>(data);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Take a ticket number
        /// </summary>
        /// <param name="zoneID"></param>
        /// <param name="people"></param>
        /// <param name="languageID"></param>
        /// <returns></returns>
        public QueueTicket TakeQueueTicket(long zoneID, int? people = null, int languageID = 1)
        {
            var url = string.Format("api/QueueManagement/TakeTicketNumber?zoneID={0}&languageID={1}", zoneID, languageID);
            // The party size is sent as "persons" only when given. The body is an empty form.
            if (people != null)
                url += string.Format("&persons={0}", people);
            try
            {
                var args = new Dictionary<string, string>();

                var content = new FormUrlEncodedContent(args);

                var data = http.postRestResponse(url, content, false);

                // The server answers with a list, and only its first ticket is returned.
                return Utils.Deserialize<IEnumerable<QueueTicket>>(data)?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets queue tickets
        /// </summary>
        /// <param name="storeID">Store ID</param>
        /// <param name="languageID">Language ID</param>
        /// <returns>all queue tickets</returns>
        public IEnumerable<QueueTicket> GetQueueTickets(long? storeID = null, int languageID = 1)
        {
            // A null storeID is formatted as an empty value in the query.
            var url = string.Format("api/QueueManagement/GetTickets?storeID={0}&languageID={1}", storeID, languageID);
            try
            {
                var data = http.getRestResponse(url);

                return Utils.Deserialize<IEnumerable<QueueTicket>>(data);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets queue tickets
        /// </summary>
        /// <param name="ticketID">Ticket ID</param>
        /// <param name="languageID">Language ID</param>
        /// <returns>A queue ticket</returns>
        public QueueTicket GetQueueTicket(long ticketID, int languageID = 1)
        {
            var url = string.Format("api/QueueManagement/GetTicket?ticketID={0}&languageID={1}", ticketID, languageID);
            try
            {
                var data = http.getRestResponse(url);

                return Utils.Deserialize<QueueTicket>(data);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return null;
            }
        }

        public IEnumerable<ChatMessage> GetChatMessages(string tag, long externalid)
        {
            IEnumerable<ChatMessage> data = null;
            var url = string.Format("api/chat/GetChat?tags={0}&ExternalId={1}", tag, externalid);
            try
            {
                // Null on failure. tag and externalid are placed into the query as given.
                data = Utils.Deserialize<IEnumerable<ChatMessage>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return data;
        }

        public bool SendChatMessage(ChatMessage chatMessage)
        {
            try
            {
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(chatMessage), Encoding.UTF8, "application/json");
                var url = "api/chat/SendMessage";

                http.postRestResponse(url, content, false);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Contains no await, so the post runs synchronously and the returned task is already
        /// complete. Errors are swallowed.
        /// </summary>
        public async Task SaveApplicationAnalyticsSession(ApplicationAnalyticsSession analyticsSession)
        {
            try
            {
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(analyticsSession), Encoding.UTF8, "application/json");
                http.postRestResponse("api/ApplicationAnalytics/AnalyticsSave", content, false);
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Uploads each file in the HTTP_LOGS folder under the current root folder and deletes the
        /// files whose upload returns a response. A missing folder or no files counts as success,
        /// and any exception gives false.
        /// </summary>
        public async Task<bool> SendLogFiles()
        {
            try
            {
                var rootFolder = http.GetRootFolder();
                if (await rootFolder.CheckExistsAsync("HTTP_LOGS") != PCLStorage.ExistenceCheckResult.FolderExists)
                    return true;

                var logFolder = await rootFolder.CreateFolderAsync("HTTP_LOGS", PCLStorage.CreationCollisionOption.OpenIfExists);
                var files = (await logFolder.GetFilesAsync())?.ToList();
                if (files == null || !files.Any())
                    return true;

                foreach (var file in files)
                {
                    using (var stream = await file.OpenAsync(PCLStorage.FileAccess.Read))
                    {
                        using (var content = new MultipartFormDataContent())
                        {
                            content.Add(new StreamContent(stream), "logFile", file.Name);
                            if (http.postRestResponse("api/client/UploadLog", content, false) != null)
                                await file.DeleteAsync();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<List<LoyaltyCard>> GetLoyaltyCardsAsync()
        {
            System.Collections.Generic.List<LoyaltyCard> ret = null;
            try
            {
                var url = "api/loyalty/GetLoyaltyCards";
                // Null on failure.
                var cardResposne = await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, url, null);
                ret = Utils.Deserialize<List<LoyaltyCard>>(cardResposne);
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        public async Task<bool> DeleteLoyaltyCard(long id)
        {
            try
            {
                var url = "api/loyalty/DeleteLoyaltyCard?ID=" + id.ToString();
                // Deletion is requested with a GET. Any non-throwing response counts as success.
                await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, url, null);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool UseLoyalty(long storeID)
        {
            try
            {
                var store = this.GetStore(storeID);
                // True when the store has a loyalty system. A failed store load gives false.
                return store.store.LoyaltySystem != null;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        internal CardInformation GetLoyaltyCardStatus(string codCard, long storeId, bool save, string json = "")
        {
            try
            {
                // Posts the optional JSON body, empty by default, to the card lookup. save is
                // rendered as "True" or "False" in the query.
                var url = string.Format("api/loyalty/GetLoyaltyCard?storeID={0}&cardNumber={1}&save={2}",
                    storeId, codCard, save);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                return Utils.Deserialize<CardInformation>(http.restResponse(HTTPUtils.HTTPMETHOD.POST, url, content, false));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a cart for the store when none exists, then sets the card on it. The result is
        /// always an empty string.
        /// </summary>
        public async Task<string> SetLoyaltyCard(string codCard, long storeId)
        {
            if (currentCart == null)
                CreateCart(storeId);
            await currentCart.SetLoyaltyCard(codCard, false);
            return "";
        }

        public event EventHandler<KioskConfigurationUpdateEventArgs> KioskConfigurationUpdateBroadcasted;
        IWebSocketConnection KioskConfigurationUpdateSocket { get; set; }
        string KioskConfigurationUpdateSocketUrlPath { get { return this.urlSocket + "/UpdateKioskConfiguration"; } }
        /// <summary>
        /// A null configuration ID is stored as 0.
        /// </summary>
        public class KioskConfigurationUpdateEventArgs : EventArgs
        {
            public long StoreId { get; private set; }
            public long KioskConfigurationId { get; private set; }
            public KioskConfigurationUpdateEventArgs(long storeId, long? kioskConfigurationId)
            {
                this.StoreId = storeId;
                this.KioskConfigurationId = kioskConfigurationId.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Set by KioskLogin and cleared by KioskLogout. While set, websocket updates only raise
        /// KioskForceProductsUpdate, and acknowledgements and status updates are sent.
        /// </summary>
        private long? KioskID { get; set; }
        /// <summary>
        /// Copies the configuration, token, fee products, templates, media schedules and suggestion
        /// family from the response onto the kiosk. The kiosk's token then replaces any session on
        /// http and KioskID is recorded. It returns null on any failure.
        /// </summary>
        public Kiosk KioskLogin(string accessCode)
        {
            try
            {
                var url = "api/kiosk/get?accessCode=" + accessCode;
                var kioskResponse = Utils.Deserialize<KioskResponse>(http.getRestResponse(url));
                if (kioskResponse == null)
                    return null;

                var kioskResponseItem = kioskResponse.Kiosk;
                if (kioskResponseItem == null)
                    return null;

                kioskResponseItem.Configuration = kioskResponse.KioskConfiguration;
                kioskResponseItem.AccessToken = kioskResponse.AccessToken;
                kioskResponseItem.TakeAwayFeeProductIds = kioskResponse.TakeAwayFeeProductIds;
                kioskResponseItem.RestaurantFeeProductIds = kioskResponse.RestaurantFeeProductIds;
                kioskResponseItem.BagFeeProductIds = kioskResponse.BagFeeProductIds;
                kioskResponseItem.ProductsTemplates = kioskResponse.Products_Templates;
                kioskResponseItem.MediaSchedules = kioskResponse.Media_Schedules;
                kioskResponseItem.KioskSuggestionFamily = kioskResponse.KioskSuggestionFamily;
                kioskResponseItem.ConfigShowUnavailableProducts = kioskResponse.ConfigShowUnavailableProducts;
                this.http.Reset(null);
                this.http.Reset(kioskResponseItem.AccessToken);
                this.KioskID = kioskResponseItem.KioskID;

                return kioskResponseItem;
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        public void KioskLogout()
        {
            this.KioskID = null;
        }

        /// <summary>
        /// Unlike ConnectWebsockets there is no open check, so each call creates and opens a new
        /// connection.
        /// </summary>
        public void ConnectKioskConfigurationUpdateSocket()
        {
            try
            {
                this.KioskConfigurationUpdateSocket = WebSocketFactory.Create();
                this.KioskConfigurationUpdateSocket.Open(this.KioskConfigurationUpdateSocketUrlPath, null);
                this.KioskConfigurationUpdateSocket.OnOpened += KioskConfigurationUpdateSocketOnOpenedEvent;
                this.KioskConfigurationUpdateSocket.OnMessage += KioskConfigurationUpdateSocketOnMessageEvent;
                this.KioskConfigurationUpdateSocket.OnClosed += KioskConfigurationUpdateSocketOnClosedEvent;
            }
            catch (Exception ex)
            {
            }
        }

        private void KioskConfigurationUpdateSocketOnOpenedEvent()
        {
        }

        /// <summary>
        /// An unreadable message is ignored. Otherwise the event is raised with this instance as
        /// sender and the configuration timestamp is acknowledged.
        /// </summary>
        private void KioskConfigurationUpdateSocketOnMessageEvent(string message)
        {
            UpdateData data = null;
            try
            {
                data = Utils.Deserialize<UpdateData>(message);
            }
            catch (Exception ex)
            {
            }
            if (data == null)
                return;

            var e = new KioskConfigurationUpdateEventArgs(data.Store, data.KioskConfiguration);
            this.KioskConfigurationUpdateBroadcasted?.Invoke(this, e);

            AcknowledgeWebSocketMessage(null, DateTime.Now);
        }

        /// <summary>
        /// Reopens the same socket when it closes, keeping its handlers.
        /// </summary>
        private void KioskConfigurationUpdateSocketOnClosedEvent()
        {
            this.KioskConfigurationUpdateSocket.Open(this.KioskConfigurationUpdateSocketUrlPath, null);
        }

        /// <summary>
        /// async void: callers cannot await it, and errors are swallowed. Nothing is sent without a
        /// kiosk. Timestamps use yyyy-MM-dd HH:mm:ss, and a null one is sent as an empty value.
        /// </summary>
        public async void AcknowledgeWebSocketMessage(DateTime? dataUpdate, DateTime? kioskConfigurationUpdate)
        {
            if (this.KioskID == null)
                return;

            try
            {
                var url = string.Format("api/kiosk/acknowledgesocketmessage?kioskID={0}&dataUpdate={1}&kioskConfigurationUpdate={2}",
                    this.KioskID,
                    dataUpdate?.ToString("yyyy-MM-dd HH:mm:ss"),
                    kioskConfigurationUpdate?.ToString("yyyy-MM-dd HH:mm:ss"));

                await this.http.restResponseAsync(HTTPUtils.HTTPMETHOD.POST, url, null);
            }
            catch (Exception ex)
            {
            }
        }

        public async void UpdateKioskStatus(string winrestStatusResponseJSON)
        {
            // Skipped without a kiosk or with a blank status body. The JSON is forwarded
            // unchanged.
            if (this.KioskID == null || String.IsNullOrWhiteSpace(winrestStatusResponseJSON))
                return;

            try
            {
                await this.http.restResponseAsync(HTTPUtils.HTTPMETHOD.POST, String.Format("api/kiosk/UpdateKioskStatus?kioskID={0}", this.KioskID),
                    new StringContent(winrestStatusResponseJSON, Encoding.UTF8, "application/json"));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Raised by the update socket in kiosk mode instead of reloading products. Nothing in this
        /// class resets it.
        /// </summary>
        public bool KioskForceProductsUpdate { get; set; }

        /// <summary>
        /// Shape of both websocket messages: the store ID, plus an optional product, product family
        /// or kiosk configuration ID.
        /// </summary>
        public class UpdateData
        {
            public long Store { get; set; }
            public long? Product { get; set; }
            public long? ProductFamily { get; set; }
            public long? KioskConfiguration { get; set; }
        }

        public class LoyaltyCard
        {
            public long ID { get; set; }
            public string LoyaltyCardImage { get; set; }
            public string CardNumber { get; set; }
        }

        public List<AxisResponse> GetAxisOccupancy(long storeID)
        {
            List<AxisResponse> ret = null;
            var url = "api/axis/get?storeID=" + storeID.ToString();
            try
            {
                // Null on failure.
                ret = Utils.Deserialize<List<AxisResponse>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return ret;
        }

        public IEnumerable<SectionProductHighlight> GetProductHighlights(int languageID = 1, DateTime? dateTime = null, long? storeID = null)
        {
            IEnumerable<SectionProductHighlight> data = null;
            // The optional dateTime is sent as yyyy-MM-ddTHH:mm:ss. The storeID is appended only
            // when given.
            var url = string.Format("api/query/GetProductHighlights?languageID={0}", languageID);
            if (dateTime != null)
                url += "&dateTime=" + dateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss");
            if (storeID != null)
                url += string.Format("&storeID={0}", storeID.GetValueOrDefault());

            try
            {
                data = Utils.Deserialize<IEnumerable<SectionProductHighlight>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return data;
        }


        /// <summary>
        /// Get all CMS from the specific CmsGroup
        /// </summary>
        /// <param name="languageID">LanguageID</param>
        /// <param name="CmsGroupId">CmsGroupId</param>
        /// <param name="getCmsStores">Gets the Application Cms, if false</param>
        /// <returns></returns>
        public IEnumerable<CmsBooking> GetCms(int languageID = 1, long CmsGroupId = 0, bool getCmsStores = false)
        {
            IEnumerable<CmsBooking> data = null;
            // getCMSStores is appended only when true, so false is never sent explicitly.
            var url = string.Format("api/cms/get?languageID={0}&CmsGroup={1}", languageID, CmsGroupId);
            if(getCmsStores)
                url += String.Format("&getCMSStores={0}", getCmsStores);

            try
            {
                data = Utils.Deserialize<IEnumerable<CmsBooking>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return data;
        }

        public IEnumerable<CmsBooking> GetCms(int languageID = 1, string CmsGroupName = null)
        {
            IEnumerable<CmsBooking> data = null;
            var url = string.Format("api/cms/getbygroupname?languageID={0}", languageID);
            // The group name is appended only when not empty.
            if (!String.IsNullOrEmpty(CmsGroupName))
                url += "&CmsGroupName=" + CmsGroupName;

            try
            {
                data = Utils.Deserialize<IEnumerable<CmsBooking>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return data;
        }

        public List<BusinessDirectory> GetBusinessDirectories()
        {
            List<BusinessDirectory> data = null;
            var url = "api/query/businessdirectory";

            try
            {
                // Null on failure, for both directory methods.
                data = Utils.Deserialize<List<BusinessDirectory>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return data;
        }

        public List<BusinessDirectoryDepartment> GetBusinessDirectoryDepartments(long businessDirectoryID)
        {
            List<BusinessDirectoryDepartment> data = null;
            var url = string.Format("api/query/businessdirectorydepartment?BusinessDirectoryId={0}", businessDirectoryID);

            try
            {
                data = Utils.Deserialize<List<BusinessDirectoryDepartment>>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return data;
        }

        public TableDetails GetTableDetails(string accumulator, long storeID)
        {
            TableDetails data = null;
            var url = string.Format("api/transaction/gettabledetails?accumulator={0}&storeID={1}",
                   accumulator, storeID);

            try
            {
                // Null on failure.
                data = Utils.Deserialize<TableDetails>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
            }
            return data;
        }

        public AccumulatorDetails GetAccumulatorDetails(long storeID, int? tableNumber = null)
        {
            // The stored QR accumulator token takes precedence over a table number. With neither,
            // it returns null without a request.
            var url = string.Format("api/transaction/GetAccumulatorDetails?storeID={0}", storeID);
            if (!string.IsNullOrWhiteSpace(this.QRCode))
                url += "&accumulatorToken=" + this.QRCode;
            else if (tableNumber != null)
                url += "&tableNumber=" + tableNumber.ToString();
            else
                return null;

            try
            {
                return Utils.Deserialize<AccumulatorDetails>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public AccumulatorDetails GetPendingAccumulatorOrder()
        {
            // A stored accumulator token and a positive process ID are both required. When the
            // server's process ID differs from the stored one, both values are deleted and null is
            // returned.
            var accumulator = this.GetAccumulatorToken();
            var winrestProcessID = this.GetWinRestProcessID();
            if (string.IsNullOrWhiteSpace(accumulator) || winrestProcessID == null || winrestProcessID <= 0)
                return null;

            var url = string.Format("api/transaction/GetAccumulatorDetails?accumulatorToken=" + accumulator);
            try
            {
                var accumulatorResult = Utils.Deserialize<AccumulatorDetails>(http.getRestResponse(url));
                if (accumulatorResult.WinRestProcessID != winrestProcessID)
                {
                    this.DeleteAccumulatorToken();
                    this.DeleteWinRestProcessID();
                    return null;
                }
                return accumulatorResult;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool RequestBill(string accumulator, long storeID)
        {
            var url = string.Format("api/transaction/requestbill?accumulator={0}&storeID={1}", accumulator, storeID);
            try
            {
                // True only when the post returns a response. Failures give false.
                if (http.postRestResponse(url, null, false) != null)
                    return true;
            }
            catch
            {

            }
            return false;
        }

        public AccumulatorDetails GetAccumulatorDetailsByTableName(long storeID, string TableName)
        {
            // A store of 0 or a blank table name returns null without a request.
            if (storeID == 0 || string.IsNullOrEmpty(TableName.Trim()))
                return null;

            var url = string.Format("api/transaction/GetAccumulatorDetailsByTableName?storeID={0}&TableName={1}", storeID, TableName);
            try
            {
                return Utils.Deserialize<AccumulatorDetails>(http.getRestResponse(url));
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public List<ResourceReservation> GetResourceReservations(DateTime? sinceDate = null)
        {
            return ResourceReservation.GetClientReservations(this, sinceDate);
        }
        public ResourceReservation GetResourceReservation(long resourceReservationID)
        {
            return ResourceReservation.GetResourceReservation(this, resourceReservationID);
        }

        public bool SetClient(long transactionID)
        {
            var arguments = new List<KeyValuePair<string, string>>();
            // The session is refreshed first, and the post then links the transaction to the
            // logged client with an empty form body.
            this.UserLogin();
            try
            {
                var content = new FormUrlEncodedContent(arguments);
                http.postRestResponse("api/transaction/SetClient?transactionID=" + transactionID, content, false);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads a store QR code in one of three forms: a store with a table code after '#', a
        /// store with an order after a further '/', or a bare store. A non-numeric store gives
        /// Store_Invalid, and a parse failure gives null.
        /// </summary>
        public QRCodeResult ReadQRCode(string code)
        {
            string sid = null;
            try
            {
                long storeID = 0;
                // The store ID starts after the first '/' at index 10 or later. For example, in
                // "xxxxxxxxxx/42#T7" that '/' is at index 10, so the ID starts at 11 and ends at
                // the '#', giving 42, and the table code is "T7".
                var indexStoreID = code.IndexOf("/", 10) + 1;
                var indexTableCode = code.IndexOf("#");
                var indexOrderTransaction = code.IndexOf("/", indexStoreID);

                if (indexTableCode > 0)
                    sid = code.Substring(indexStoreID, indexTableCode - indexStoreID);
                else if (indexOrderTransaction > 0)
                    sid = code.Substring(indexStoreID, indexOrderTransaction - indexStoreID);
                else
                    sid = code.Substring(indexStoreID);

                if (long.TryParse(sid, out storeID))
                {
                    if (indexTableCode > 0)
                    {
                        // The table code becomes QRCode, which later payments and accumulator
                        // lookups send as the accumulator token.
                        this.QRCode = code.Substring(indexTableCode + 1);
                        return new QRCodeResult() { Result = QRCodeResult.ErrorResult.QRCodeTable_OK, Store = this.GetStore(storeID), Type = QRCodeResult.TypeResult.QRCodetable };
                    }
                    else if (indexOrderTransaction > 0)
                    {
                        // Order codes need a logged user. For "xxxxxxxxxx/42/9001", order 9001 is
                        // linked to the client through SetClient.
                        if (!this.UserLogged)
                            return new QRCodeResult() { Result = QRCodeResult.ErrorResult.TransactionKiosque_needLogin, Store = null, Type = QRCodeResult.TypeResult.TransactionKiosque };
                        var order = code.Substring(indexOrderTransaction + 1);
                        this.SetClient(long.Parse(order));
                        return new QRCodeResult()
                        {
                            Result = QRCodeResult.ErrorResult.TransactionKiosque_OK,
                            Store = null,
                            Type = QRCodeResult.TypeResult.TransactionKiosque,
                            TransactionID = long.Parse(order)
                        };
                    }
                    else
                        return new QRCodeResult() { Result = QRCodeResult.ErrorResult.Store_OK, Store = this.GetStore(storeID), Type = QRCodeResult.TypeResult.Store, TransactionID = null };
                }
                else
                    return new QRCodeResult { Result = QRCodeResult.ErrorResult.Store_Invalid, Store = null, Type = QRCodeResult.TypeResult.Store };
            }
            catch { }
            return null;
        }

        public List<DeliverySlots> GetDeliverySlots(StoreObject store)
        {
            List<DeliverySlots> data = null;
            try
            {
                // Null on any failure.
                data = DeliverySlots.GetDeliverySlots(this, store);
            }
            catch
            { }
            return data;
        }

        public List<DeliverySlotsAvailable> GetDeliverySlotsAvailable(StoreObject store)
        {
            List<DeliverySlotsAvailable> data = null;
            try
            {
                // Uses the current cart total, so it needs an existing cart. Without one, the
                // exception is caught and null is returned.
                data = DeliverySlotsAvailable.GetDeliverySlotsAvailable(this, store, CurrentCart.Total);
            }
            catch
            { }
            return data;
        }

        public List<SectionProductStoreTags> GetSectionProductStoreTags(StoreObject store)
        {
            List<SectionProductStoreTags> data = null;
            try
            {
                // Null on any failure.
                data = SectionProductStoreTags.GetSectionProductStoreTags(this, store);
            }
            catch
            { }
            return data;
        }

        /// <summary>
        /// Checks the cart against the store's daily stock. Without stock data, every line is
        /// removed and NoStockAvailable is returned. Lines without stock are removed, and
        /// quantities above stock are lowered, which reports QuantityChanged.
        /// </summary>
        public Cart.ValidationResult UpdateProductCartDailyStock()
        {
            try
            {
                var result = Cart.ValidationResult.OK;
                var prodDailyStock = SectionProductOb.GetDailyStock(this, CurrentCart.StoreId);

                if (prodDailyStock == null || prodDailyStock.Count == 0)
                {
                    foreach (var item in this.CurrentCart.Lines)
                        this.CurrentCart.Remove(item, true);
                    return Cart.ValidationResult.NoStockAvailable;
                }
                // Lines to drop are collected and removed after the loop, so the cart's line
                // collection is not changed while it is being enumerated.
                var listDailyDone = new List<CartItem>();
                foreach (var line in this.CurrentCart.Lines)
                {
                    var productStock = prodDailyStock.Find(x => x.ProductID == line.ProductId);
                    if (productStock == null || productStock.Stock <= 0) // Product not in the same store or product has been removed from the store and stock has not been updated
                    {
                        listDailyDone.Add(line);
                        result = Cart.ValidationResult.QuantityChanged;
                    }
                    else if (line.Quantity > productStock.Stock)
                    {
                        // The quantity is clamped to the stock. For example, 5 ordered with 3 in
                        // stock becomes 3.
                        line.Quantity = productStock.Stock;
                        result = Cart.ValidationResult.QuantityChanged;
                    }
                }
                if (listDailyDone.Count > 0)
                {
                    foreach (var item in listDailyDone)
                        this.CurrentCart.Remove(item, true);
                }
                // If every line was removed, the result is NoStockAvailable instead of
                // QuantityChanged.
                if (CurrentCart.CountLines == 0)
                    return Cart.ValidationResult.NoStockAvailable;
                return result;
            }
            catch
            {
                return Cart.ValidationResult.NoStockAvailable;
            }
        }

        public IEnumerable<string> GetAllImageUrls()
        {
            // Gathers image paths from cached product images, family images and ingredient images,
            // and drops blank values. The sequence is lazy and reads the caches when enumerated.
            return this._PRODUCTS_.SelectMany(query => query.Value).SelectMany(query => query.images).Select(query => query.ProductImagePath)
                .Concat(this._PRODUCT_ALL_FAMILY_.SelectMany(query => query.Value).Select(query => query.productFamily).Select(query => query.Image))
                .Concat(this._PRODUCT_INGREDIENT_.SelectMany(query => query.Value).SelectMany(query => query.Ingredient?.images ?? Enumerable.Empty<SectionProductImage>()).Select(query => query.ProductImagePath))
                .Where(query => !String.IsNullOrWhiteSpace(query));
        }

        /// <summary>
        /// Gets a product that has a barcode as identifier
        /// </summary>
        /// <param name="barcode">The product barcode</param>
        /// <param name="storeID">The store ID</param>
        /// <returns>Section product object</returns>
        public SectionProductObject GetProductWithBarcode(string barcode, long storeID, IEnumerable<SectionProductStoreTags> ProductTags)
        {
            // Works only on products already cached for the store and makes no request.
            if (this._PRODUCTS_?.ContainsKey(storeID) != true)
                return null;

            var products = this._PRODUCTS_[storeID];
            if (products?.Any() != true)
                return null;
            // Both sides are upper-cased, so barcode matching ignores case.
            barcode = barcode.ToUpperInvariant();

            var product = products.FirstOrDefault(query => query?.product?.BarCode?.ToUpperInvariant() == barcode);
            if (product == null && ProductTags != null && ProductTags.Any())
            {
                // Tags are compared with the upper-cased barcode, so a tag stored in lower case
                // does not match.
                var productTag = ProductTags?.FirstOrDefault(query => query.Tag == barcode && query.StoreID == storeID);
                if (productTag != null)
                {
                    product = products.FirstOrDefault(query => query?.product?.ProductID == productTag.ProductID);
                }
            }
            if (product != null)
            {
                // Uses the same date window as GetFiterExclusionsProducts. A product outside its
                // StartDate–EndDate range is treated as not found.
                var startDate = new DateTime(2000, 1, 1);
                var endDate = new DateTime(2099, 1, 1);
                var curDate = DateTime.Now.Date;
                if (product.product.StartDate != null || product.product.EndDate != null)
                {
                    if (curDate < product.product.StartDate.GetValueOrDefault(startDate) || curDate > product.product.EndDate.GetValueOrDefault(endDate))
                    {
                        return null;
                    }
                }
            }
            return product;
        }

        public void GetStagingConfigNotifications()
        {
            var url = "api/query/GetStagingConfigNotification";
            try
            {
                var data = http.getRestResponse(url);
                // Failures store an empty list, so GetStagingMessage then returns null.
                this.StagingConfigNotifications = Utils.Deserialize<List<StagingConfigNotification>>(data);
            }
            catch (Exception ex)
            {
                this.StagingConfigNotifications = new List<StagingConfigNotification>();
            }
        }

        public string GetStagingMessage(Store store, long StagingStatusId)
        {
            try
            {
                // Notification text is picked in order of precedence: a match for the store, then
                // one for its brand, then any entry for the status. Null means nothing matched.
                if (store == null || this.StagingConfigNotifications == null || this.StagingConfigNotifications.Count == 0)
                    return null;

                foreach (var item in this.StagingConfigNotifications)
                {
                    var storeNotification = this.StagingConfigNotifications.FirstOrDefault(x => x.StoreID == store.StoreID && x.StagingStatusId == StagingStatusId);
                    if (storeNotification != null)
                        return storeNotification.Text;

                    var brandNotification = this.StagingConfigNotifications.FirstOrDefault(x => x.BrandID == store.BrandID && x.StagingStatusId == StagingStatusId);
                    if (brandNotification != null)
                        return brandNotification.Text;

                    var statusNotification = this.StagingConfigNotifications.FirstOrDefault(x => x.StagingStatusId == StagingStatusId);
                    if (statusNotification != null)
                        return statusNotification.Text;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public int GetStoreCacheCount()
        {
            return this._STORES_ != null ? this._STORES_.Count : 0;
        }

        public StoreObject GetStoreFromCache(long StoreID)
        {
            if (GetStoreCacheCount() == 0)
                return null;

            // ID 0 returns whichever cached store the dictionary enumerates first.
            if (StoreID == 0)
                return this._STORES_.First().Value;

            if (this._STORES_.TryGetValue(StoreID, out var value))
                return value;
            return null;
        }

        public void ResetLoyaltyPrizesSelect()
        {
            this.LoyaltyPrizesSelect = new Dictionary<long, int>();
        }

        public void AddToLoyaltyPrizesSelect(long codPrize, int Qtd)
        {
            try
            {
                if (this.LoyaltyPrizesSelect == null)
                    this.LoyaltyPrizesSelect = new Dictionary<long, int>();
                // Sets, rather than adds to, the quantity for a prize code.
                if (this.LoyaltyPrizesSelect.ContainsKey(codPrize))
                    this.LoyaltyPrizesSelect[codPrize] = Qtd;
                else
                    this.LoyaltyPrizesSelect.Add(codPrize, Qtd);
            }
            catch (Exception ex)
            {
            }
        }

        public int GetLoyaltyPrizesSelect(long codPrize)
        {
            try
            {
                if (this.LoyaltyPrizesSelect == null)
                    this.LoyaltyPrizesSelect = new Dictionary<long, int>();
                // Unknown prize codes give 0.
                if (this.LoyaltyPrizesSelect.ContainsKey(codPrize))
                    return this.LoyaltyPrizesSelect[codPrize];
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        public NewReservationDetail GetReservationDetail(long resourceReservationDetailID)
        {
            return ResourceReservationDetail.GetReservationDetail(this, resourceReservationDetailID);
        }

        public bool CancelResourceReservationDetail(long resourceReservationDetailID)
        {
            return ResourceReservationDetail.CancelResourceReservationDetail(this, resourceReservationDetailID);
        }

        public bool ChangeResourceReservationDetail(long resourceReservationDetailID, long resourceMatrixId)
        {
            return ResourceReservationDetail.ChangeResourceReservationDetail(this, resourceReservationDetailID, resourceMatrixId);
        }

        public async Task<ZalrenoChannels> ZalrenoObtainCommunicationChannels(string codCard)
        {
            try
            {
                var url = string.Format("api/loyalty/ZalrenoGetCommunicationChannels?cardNumber={0}",
                    codCard);
                // The response is unzipped before it is deserialized. Failures give null.
                var json = Utils.UnZip(await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, url, null));
                return Utils.Deserialize<ZalrenoChannels>(json);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// email is 1 and cellphone is 2, but the channel is sent as its text name.
        /// </summary>
        public enum ZalrenoChannel { email = 1, cellphone };
        public async Task<bool> ZalrenoSendIdentityCode(string codCard, ZalrenoChannel chanell)
        {
            try
            {
                var url = string.Format("api/loyalty/ZalrenoSendIdentityCode?cardNumber={0}&chanell={1}",
                    codCard, chanell == ZalrenoChannel.cellphone ? "cellphone" : "email");
                await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, url, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> ZalrenoValidateIdentityCode(string codCard, string code, long storeId)
        {
            try
            {
                // Success means the request did not throw. The response content is not checked.
                var url = string.Format("api/loyalty/ValidateIdentityCode?cardNumber={0}&code={1}&storeId={2}",
                    codCard, code, storeId);
                await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, url, null);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public async Task<bool> ZalrenoObtainCardValueUseAuthorization(string codCard, string cellphone, long storeID, decimal total)
        {
            try
            {
                // The amount is formatted with two decimals and any comma turned into a point. For
                // example, 12.5 is sent as "12.50" in every culture.
                var url = string.Format("api/loyalty/ZalrenoObtainCardValueUseAuthorization?cardNumber={0}&cellphone={1}&storeId={2}&card_value_to_use={3}",
                    codCard, cellphone, storeID, total.ToString("0.00").Replace(",", "."));
                var ret = await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, url, null);
                return ret != null;
            }
            catch
            {
                return false;
            }
        }
        public async Task<PinResponse> ZalrenoValiatePin(string pin, string param, long storeId)
        {
            try
            {
                var url = string.Format("api/loyalty/ZalrenoValidatePin?card_pin_inserted={0}&storeId={1}",
                    pin, storeId);
                // param is sent in a JSON body, with null sent as an empty string.
                var content = new StringContent(new JObject { { "param", param ?? "" } }.ToString(Formatting.None)
               , Encoding.UTF8, "application/json");
                var ret = await http.restResponseAsync(HTTPUtils.HTTPMETHOD.POST, url, content);
                return Utils.Deserialize<PinResponse>(ret);
            }
            catch { }
            // Any failure reports not blocked and not accepted.
            return new PinResponse() { Blocked = false, Response = false };
        }

        /// <summary>
        /// Loads the bootstrap data (shoppings, new stores, stores with shadow, suggested products,
        /// languages) into baseData. It defaults language ID and locale from CurrentLanguage and
        /// includes the location when one is known.
        /// </summary>
        public async Task GetInit(GoogleMapPlaceAPI.Location currentLocation, int? languageID = null, string locate = null)
        {
            this.CurrentLocation = currentLocation;
            if (languageID == null)
                languageID = CurrentLanguage.LanguageID;
            if (locate == null)
                locate = CurrentLanguage.Locale;

            var url = "";
            // With LoadInit off, only the language list is loaded and the location is ignored.
            if (!this.LoadInit)
            {
                this.baseData = new BaseData()
                {
                    Languages = Model.Language.GetLanguages(this)
                };
                return;
            }

            if (currentLocation != null)
            {
                url = "api/query/GetInit?curretnLat={0}&curretnLon={1}&languageID={2}&languageLocate={3}";
                // Commas are turned into points so coordinates are sent with '.' as the decimal
                // separator whatever the culture.
                url = string.Format(url, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), languageID, locate);
            }
            else
            {
                url = "api/query/GetInit?languageID={0}&languageLocate={1}";
                url = string.Format(url, languageID, locate);
            }

            try
            {
                // Blocks on the async request. A null result or any exception leaves the existing
                // baseData unchanged.
                var data = http.GetRestResponseAsync<BaseDataResult>(url).Result;
                if (data == null)
                    return;
                // The store lists are converted through StoreOB.Convert using the characteristics
                // sent with each list.
                this.baseData = new BaseData()
                {
                    Shoppings = data.Shoppings,
                    NewStores = StoreOB.Convert(this, data.NewStores.Stores, data.NewStores.Characteristic, null, null, null, true),
                    StoresWithShadow = StoreOB.Convert(this, data.StoresWithShadow.Stores, data.StoresWithShadow.Characteristic, null, null, null, true),
                    SuggestedProducts = SectionProductOb.Convert(this, data.SuggestedProducts),
                    Languages = data.Languages
                };
            }
            catch
            {
                return;
            }
        }
    }
}
