using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Products reply of the platform API. Like StoreResult, the child lists are flat and are
    /// matched to each product by ProductID (and to each store by StoreID) in SectionProductOb.
    /// </summary>
    public class ProductsResult
    {
        public List<SectionProduct> Products { get; set; }
        public List<SectionProductStore> ProductStores { get; set; }
        public List<SectionProductTranslation> ProductTranslations { get; set; }
        public List<SectionProductImage> ProductImages { get; set; }
        public List<SectionProductNutritionalValue> NutritionalValues { get; set; }
        public List<SectionProductAllergenProduct> ProductAllergens { get; set; }
        public List<SectionProductDailyForNextDays> ProductDailyForNextDays { get; set; }
        public List<SectionProductSupplier> ProductSuppliers { get; set; }
        public List<SectionProductDailyTypeProducts> ProductDailyTypeProducts { get; set; }
        public List<SectionProductPackaging> ProductPackagings { get; set; }
        public List<SectionProductProductFamily> ProductFamilies { get; set; }

        // Store catalogue: only in the reply for one store.
        public List<SectionProductFamily> Families { get; set; }
        public List<SectionProductFamilyTranslation> FamilyTranslations { get; set; }
        public List<SectionProductMenu> Menus { get; set; }
        public List<SectionProductMenuLevel> MenuLevels { get; set; }
        public List<SectionProductMenuProduct> MenuProducts { get; set; }
        public List<SectionProductIngredient> Ingredients { get; set; }
        public List<SectionProductSuggestion> Suggestions { get; set; }
        public List<SectionProductDeliveryExclusion> DeliveryExclusions { get; set; }
        public List<SectionProductDayExclusion> DayExclusions { get; set; }
        public List<SectionProductCharacteristic> Characteristics { get; set; }
        public List<SectionProductUpgrade> Upgrades { get; set; }
        public ProductsTemplate Templates { get; set; }
        public ProductGroup Groups { get; set; }
    }

    /// <summary>
    /// Loads a store's catalogue from the platform API into the Manager caches.
    /// </summary>
    public static class SectionProductOb
    {
        /// <summary>
        /// The store's products, from the cache unless forceUpdate. A load fills every per-store
        /// cache (products, families, menus, ingredients, suggestions, exclusions,
        /// characteristics, upgrades, templates, groups). On failure the cached list is returned,
        /// or an empty one.
        /// </summary>
        public static async Task<List<SectionProductObject>> GetProductsAsync(Manager manager, StoreObject store, bool forceUpdate, bool publishedFamiliesOnly)
        {
            var storeId = store.store.StoreID;
            List<SectionProductObject> cached;
            manager._PRODUCTS_.TryGetValue(storeId, out cached);
            if (cached != null && !forceUpdate)
                return cached;

            try
            {
                var url = string.Format("api/query/GetProducts?storeID={0}&languageID={1}&publishedFamiliesOnly={2}", storeId, manager.CurrentLanguage.LanguageID, publishedFamiliesOnly);
                var result = await manager.http.GetRestResponseAsync<ProductsResult>(url).ConfigureAwait(false);
                if (result == null)
                    return cached ?? new List<SectionProductObject>();

                var products = Convert(manager, result, store);
                var translations = result.FamilyTranslations ?? new List<SectionProductFamilyTranslation>();
                manager._PRODUCT_ALL_FAMILY_[storeId] = (result.Families ?? new List<SectionProductFamily>()).Select(x => new SectionProductFamilyObject
                {
                    productFamily = x,
                    productFamilyTranslation = translations.FirstOrDefault(t => t.ProductFamilyID == x.ProductFamilyID) ?? new SectionProductFamilyTranslation(),
                    StoreID = storeId,
                    manager = manager
                }).ToList();
                manager._MENUS_[storeId] = new Menus
                {
                    SectionProductMenu = result.Menus ?? new List<SectionProductMenu>(),
                    SectionProductMenuLevel = result.MenuLevels ?? new List<SectionProductMenuLevel>(),
                    SectionProductMenuProduct = result.MenuProducts ?? new List<SectionProductMenuProduct>()
                };
                manager._PRODUCT_INGREDIENT_[storeId] = result.Ingredients ?? new List<SectionProductIngredient>();
                manager._PRODUCT_SUGGESTION_[storeId] = result.Suggestions ?? new List<SectionProductSuggestion>();
                manager._PRODUCT_EXCLUSION_DELIVERY_[storeId] = result.DeliveryExclusions ?? new List<SectionProductDeliveryExclusion>();
                manager._PRODUCT_EXCLUSION_DAY_[storeId] = result.DayExclusions ?? new List<SectionProductDayExclusion>();
                manager._PRODUCT_CHARATERISTIC[storeId] = result.Characteristics ?? new List<SectionProductCharacteristic>();
                manager._PRODUCT_UPGRADE[storeId] = result.Upgrades ?? new List<SectionProductUpgrade>();
                if (result.Templates != null)
                    manager._PRODUCT_TEMPLATES[storeId] = result.Templates;
                else
                    manager._PRODUCT_TEMPLATES.Remove(storeId);
                manager._PRODUCT_GROUPS[storeId] = result.Groups ?? new ProductGroup();
                manager._PRODUCTS_[storeId] = products;
                return products;
            }
            catch (Exception)
            {
                return cached ?? new List<SectionProductObject>();
            }
        }

        /// <summary>
        /// Reloads one product of a store whose products are cached, keeping the cached object
        /// (so screens and cart lines holding it see the change) and raising StockChanged when its
        /// stock state changes. A product the store no longer has is dropped from the cache.
        /// </summary>
        public static void UpdateProducts(Manager manager, StoreObject store, long productId)
        {
            try
            {
                List<SectionProductObject> cached;
                if (!manager._PRODUCTS_.TryGetValue(store.store.StoreID, out cached))
                    return;

                var url = string.Format("api/query/GetProduct?storeID={0}&productID={1}&languageID={2}", store.store.StoreID, productId, manager.CurrentLanguage.LanguageID);
                var result = Utils.Deserialize<ProductsResult>(manager.http.getRestResponse(url));
                if (result == null)
                    return;
                var updated = Convert(manager, result, store).FirstOrDefault(x => x.product.ProductID == productId);
                var current = cached.FirstOrDefault(x => x.product.ProductID == productId);
                if (updated == null)
                {
                    if (current != null)
                        cached.Remove(current);
                    return;
                }
                if (current == null)
                {
                    cached.Add(updated);
                    return;
                }

                var hadStock = current.HasStock;
                current.product = updated.product;
                current.productStore = updated.productStore;
                current.productTranslation = updated.productTranslation;
                current.images = updated.images;
                current.NutritionalValues = updated.NutritionalValues;
                current.ProductAllergen = updated.ProductAllergen;
                current.ProductDailyForNextDays = updated.ProductDailyForNextDays;
                current.ProductSuppliers = updated.ProductSuppliers;
                current.ProductDailyTypeProducts = updated.ProductDailyTypeProducts;
                current.ProductPackagings = updated.ProductPackagings;
                current.ProductFamilies = updated.ProductFamilies;
                if (current.HasStock != hadStock)
                    current.OnStockChanged(new StockChangedArgs(current.HasStock));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Products of any store (search results, suggested products); each is bound to its store
        /// when that store is in the Manager cache.
        /// </summary>
        public static List<SectionProductObject> Convert(Manager manager, ProductsResult products)
        {
            return Convert(manager, products, null);
        }

        private static List<SectionProductObject> Convert(Manager manager, ProductsResult products, StoreObject store)
        {
            var ret = new List<SectionProductObject>();
            if (products?.Products == null || products.ProductStores == null)
                return ret;

            var translations = ByProduct(products.ProductTranslations, x => x.ProductID);
            var images = ByProduct(products.ProductImages, x => x.ProductID);
            var nutritionalValues = ByProduct(products.NutritionalValues, x => x.ProductID);
            var allergens = ByProduct(products.ProductAllergens, x => x.ProductID);
            var dailyForNextDays = ByProduct(products.ProductDailyForNextDays, x => x.ProductID);
            var suppliers = ByProduct(products.ProductSuppliers, x => x.ProductID);
            var dailyTypeProducts = ByProduct(products.ProductDailyTypeProducts, x => x.ProductID);
            var packagings = ByProduct(products.ProductPackagings, x => x.ProductID);
            var families = ByProduct(products.ProductFamilies, x => x.ProductID);

            foreach (var productStore in products.ProductStores)
            {
                var product = products.Products.FirstOrDefault(x => x.ProductID == productStore.ProductID);
                if (product == null)
                    continue;
                var productsStore = store;
                if (productsStore == null)
                    manager._STORES_.TryGetValue(productStore.StoreID, out productsStore);
                var id = product.ProductID;
                ret.Add(new SectionProductObject
                {
                    _manager = manager,
                    Store = productsStore,
                    product = product,
                    productStore = productStore,
                    productTranslation = translations(id).FirstOrDefault() ?? new SectionProductTranslation { ProductID = id },
                    images = images(id),
                    NutritionalValues = nutritionalValues(id),
                    ProductAllergen = allergens(id),
                    ProductDailyForNextDays = dailyForNextDays(id),
                    ProductSuppliers = suppliers(id),
                    ProductDailyTypeProducts = dailyTypeProducts(id),
                    ProductPackagings = packagings(id),
                    ProductFamilies = families(id)
                });
            }
            return ret;
        }

        private static Func<long, List<T>> ByProduct<T>(IEnumerable<T> rows, Func<T, long> productId)
        {
            var lookup = (rows ?? Enumerable.Empty<T>()).ToLookup(productId);
            return id => lookup[id].ToList();
        }

        /// <summary>
        /// Today's stock of the store's daily products; null on failure.
        /// </summary>
        public static List<SectionProductDailyStock> GetDailyStock(Manager manager, long storeId)
        {
            try
            {
                var url = string.Format("api/query/GetDailyStock?storeID={0}", storeId);
                return Utils.Deserialize<List<SectionProductDailyStock>>(manager.http.getRestResponse(url));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A product family of a store with its products and sub-families.
    /// </summary>
    public class SectionProductFamilyObject
    {
        public Manager manager { get; set; }
        public long StoreID { get; set; }
        public SectionProductFamily productFamily { get; set; }
        public SectionProductFamilyTranslation productFamilyTranslation { get; set; }
        public bool IsDailyMenuFamily { get; set; }
        /// <summary>
        /// The family's own products.
        /// </summary>
        public List<SectionProductObject> AllProducts { get; set; }
        public List<SectionProductFamilyObject> SubFamilies { get; set; }

        /// <summary>
        /// The family's own products followed by those of its sub-families.
        /// </summary>
        public List<SectionProductObject> Products
        {
            get
            {
                var products = new List<SectionProductObject>(AllProducts ?? new List<SectionProductObject>());
                if (SubFamilies != null)
                    foreach (var subFamily in SubFamilies)
                        products.AddRange(subFamily.Products);
                return products;
            }
        }

        public bool SectionProductFamilyHasProducts()
        {
            return Products.Count > 0;
        }

        /// <summary>
        /// Builds the sub-families of this family from the store's family list, the same way the
        /// Manager builds the top families: each gets its products, its production stock unless
        /// localStock, and is left out when it has no products and no production table.
        /// </summary>
        public void SetSubFamilies(IEnumerable<SectionProductFamilyObject> familyTree, IEnumerable<SectionProductObject> products, StoreObject store, bool localStock)
        {
            SubFamilies = new List<SectionProductFamilyObject>();
            foreach (var fam in familyTree.Where(x => x.productFamily.ProductFamilyParentID == productFamily.ProductFamilyID).OrderBy(x => x.productFamily.Position).ToList())
            {
                fam.StoreID = store.store.StoreID;
                fam.SetSubFamilies(familyTree, products, store, localStock);
                fam.AllProducts = products.Where(x => x.product.ProductFamilyID == fam.productFamily.ProductFamilyID || x.ProductFamilies?.Any(productFamily => productFamily.ProductFamilyID == fam.productFamily.ProductFamilyID) == true).OrderBy(p => p.product.Position).ToList();
                if (fam.productFamily.ProdutionTableValidation != null && !localStock)
                    fam.UpdateStock(store.store.StoreID, fam.productFamily.ProdutionTableValidation.Value);
                if (!fam.SectionProductFamilyHasProducts() && fam.productFamily.ProdutionTableValidation == null)
                    continue;
                SubFamilies.Add(fam);
            }
        }

        /// <summary>
        /// Sets the store stock of the family's products from the production table, raising
        /// StockChanged on each product whose stock changes. Failures leave the stock as it was.
        /// </summary>
        public void UpdateStock(long storeId, int produtionTableValidation)
        {
            try
            {
                var url = string.Format("api/query/GetProductionStock?storeID={0}&productionTableValidation={1}", storeId, produtionTableValidation);
                var stock = Utils.Deserialize<List<SectionProductDailyStock>>(manager.http.getRestResponse(url));
                if (stock == null || AllProducts == null)
                    return;
                foreach (var product in AllProducts)
                {
                    var item = stock.FirstOrDefault(x => x.ProductID == product.product.ProductID);
                    if (item == null || product.productStore.Stock == item.Stock)
                        continue;
                    product.productStore.Stock = item.Stock;
                    product.OnStockChanged(new StockChangedArgs(item.Stock > 0));
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// A store's menus: headers, level names and the choices of each level.
    /// </summary>
    public class Menus
    {
        public List<SectionProductMenu> SectionProductMenu { get; set; }
        public List<SectionProductMenuLevel> SectionProductMenuLevel { get; set; }
        public List<SectionProductMenuProduct> SectionProductMenuProduct { get; set; }

        /// <summary>
        /// The store's menus, loading the store's catalogue when they are not cached; empty lists
        /// when the store cannot be loaded.
        /// </summary>
        public static Menus Get(Manager manager, long storeId)
        {
            Menus menus;
            if (!manager._MENUS_.TryGetValue(storeId, out menus))
            {
                var store = manager.GetStore(storeId);
                if (store != null)
                    SectionProductOb.GetProductsAsync(manager, store, true, true).Wait();
                manager._MENUS_.TryGetValue(storeId, out menus);
            }
            return menus ?? new Menus
            {
                SectionProductMenu = new List<Model.SectionProductMenu>(),
                SectionProductMenuLevel = new List<Model.SectionProductMenuLevel>(),
                SectionProductMenuProduct = new List<Model.SectionProductMenuProduct>()
            };
        }
    }

    /// <summary>
    /// A product suggested with ProductID; FreeQuantity units of it come free per unit of
    /// ProductID bought.
    /// </summary>
    public class SectionProductSuggestion
    {
        public long ProductID { get; set; }
        public long ProductSuggestionID { get; set; }
        public int? FreeQuantity { get; set; }

        /// <summary>
        /// A cart line as the free-quantity lookup sees it.
        /// </summary>
        public class SectionProductSuggestionUsed
        {
            public long ProductID { get; set; }
            public int LineQuantity { get; set; }
            public int OfferQuantity { get; set; }
        }

        /// <summary>
        /// The store's products suggested with productId, after the Manager's exclusion and
        /// template filters; excludedFreeQuantity leaves out the free offers.
        /// </summary>
        public static List<SectionProductObject> Get(Manager manager, long productId, long storeId, bool filterAvailable, bool excludedFreeQuantity)
        {
            List<SectionProductSuggestion> suggestions;
            List<SectionProductObject> products;
            if (!manager._PRODUCT_SUGGESTION_.TryGetValue(storeId, out suggestions) || !manager._PRODUCTS_.TryGetValue(storeId, out products))
                return new List<SectionProductObject>();

            products = manager.GetFiterExclusionsProducts(storeId, products, (int?)manager.CurrentCart?.DeliveryType, filterAvailable, (int)Manager.ProductTemplateFilter.Suggestion);
            var ret = new List<SectionProductObject>();
            foreach (var suggestion in suggestions.Where(x => x.ProductID == productId))
            {
                if (excludedFreeQuantity && suggestion.FreeQuantity > 0)
                    continue;
                var product = products.FirstOrDefault(x => x.product.ProductID == suggestion.ProductSuggestionID);
                if (product != null)
                    ret.Add(product);
            }
            return ret;
        }

        /// <summary>
        /// The products that the cart lines earn free: for each line, every free suggestion of its
        /// product, with SuggestionOfferQuantity = FreeQuantity x the line's paid units (line
        /// quantity less its offered units).
        /// </summary>
        public static List<SectionProductObject> GetSugestionsFreeQuantity(Manager manager, List<SectionProductSuggestionUsed> products, long storeId)
        {
            var ret = new List<SectionProductObject>();
            List<SectionProductSuggestion> suggestions;
            List<SectionProductObject> storeProducts;
            if (products == null || !manager._PRODUCT_SUGGESTION_.TryGetValue(storeId, out suggestions) || !manager._PRODUCTS_.TryGetValue(storeId, out storeProducts))
                return ret;

            foreach (var line in products)
            {
                var paid = line.LineQuantity - line.OfferQuantity;
                if (paid <= 0)
                    continue;
                foreach (var suggestion in suggestions.Where(x => x.ProductID == line.ProductID && x.FreeQuantity > 0))
                {
                    var product = storeProducts.FirstOrDefault(x => x.product.ProductID == suggestion.ProductSuggestionID);
                    if (product == null)
                        continue;
                    var offer = product.Clone();
                    offer.SuggestionOfferQuantity = suggestion.FreeQuantity.Value * paid;
                    ret.Add(offer);
                }
            }
            return ret;
        }
    }
}
