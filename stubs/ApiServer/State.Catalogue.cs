// Stands in for the restaurant platform's API server: the data of the app setup (application,
// sections, configuration values, brands, company, shoppings), the stores' own records (delivery
// postal codes, agents, people inside, store clients, staging messages) and the product catalogue.
// Rows are kept as the platform's replies name their fields.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public partial class State
    {
        /// <summary>ApplicationID, Name.</summary>
        public JObject Application { get; set; }
        /// <summary>CompanyID, Name.</summary>
        public JObject Company { get; set; }
        /// <summary>SectionID, SectionParentID, LanguageID, Name.</summary>
        public List<JObject> ApplicationSections { get; set; } = new List<JObject>();
        /// <summary>Name, Value.</summary>
        public List<JObject> ConfigurationValues { get; set; } = new List<JObject>();
        /// <summary>BrandID, Name, Image.</summary>
        public List<JObject> Brands { get; set; } = new List<JObject>();
        /// <summary>ShoppingId, Name; a store's Row names its ShoppingId.</summary>
        public List<JObject> Shoppings { get; set; } = new List<JObject>();
        /// <summary>Id, StoreID, Code: a store delivers to the postal codes that start with Code.</summary>
        public List<JObject> DeliveryPostalCodes { get; set; } = new List<JObject>();
        /// <summary>StoreID and the Agent fields.</summary>
        public List<JObject> StoreAgents { get; set; } = new List<JObject>();
        /// <summary>People inside each store now, by StoreID.</summary>
        public Dictionary<long, int> StorePeople { get; set; } = new Dictionary<long, int>();
        /// <summary>StoreID and the StoreClient fields.</summary>
        public List<JObject> StoreClients { get; set; } = new List<JObject>();
        /// <summary>StagingStatusId, StoreID, BrandID, Text.</summary>
        public List<JObject> StagingNotifications { get; set; } = new List<JObject>();
        /// <summary>ProductID, Stores [{StoreID}], Brands [{BrandID}], StartDate, EndDate.</summary>
        public List<JObject> ProductHighlights { get; set; } = new List<JObject>();
        /// <summary>ProductID, StoreID, Tag, FullTag.</summary>
        public List<JObject> ProductStoreTags { get; set; } = new List<JObject>();

        /// <summary>
        /// Every store's catalogue in the flat lists of the products reply (Products, ProductStores,
        /// ProductTranslations, Families, Menus, …), each row keyed as there. A product is sold by
        /// the store of its ProductStores row, which holds its price, stock and Published; families
        /// carry their StoreID, texts their LanguageID (menu levels: LanguageId).
        /// </summary>
        public Dictionary<string, List<JObject>> Catalogue { get; set; } = new Dictionary<string, List<JObject>>();

        public List<JObject> CatalogueRows(string list)
        {
            return Catalogue.TryGetValue(list, out var rows) ? rows : new List<JObject>();
        }

        /// <summary>The product as the store sells it (price, stock, Published), or null.</summary>
        public JObject ProductStore(long storeId, long productId)
        {
            return CatalogueRows("ProductStores").FirstOrDefault(r => (long)r["StoreID"] == storeId && (long)r["ProductID"] == productId);
        }
    }
}
