/*
 * Represents one product as sold in one store: the product record, its per-store settings, its
 * translation and image lists, and a Manager reference used to reach cached store data and
 * ratings. Price, stock, menu, upgrade and ingredient answers are worked out on each read from
 * productStore, product and the manager's per-store dictionaries, which are keyed by store ID.
 * Most members need Store, productStore and _manager set first. IsModel and GetModelChilds call
 * _manager.GetProducts before reading the cache. SetAvailable and OnStockChanged pass changes to
 * listeners through ProductChanged and StockChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace RestaurantApp.Model
{
    public class SectionProductObject
    {
        /// <summary>
        /// Filled the first time GetRatingsOverall is called and kept afterwards. Clone does not
        /// copy it, so a clone fetches its own.
        /// </summary>
        internal RatingOverall ratingOverall;

        /// <summary>
        /// Raised only through OnStockChanged, always with a null sender.
        /// </summary>
        public event EventHandler<StockChangedArgs> StockChanged;
        /// <summary>
        /// Raised by SetAvailable when availability actually changes, with the changed product as
        /// sender and null arguments.
        /// </summary>
        public event EventHandler ProductChanged;

        public SectionProduct product
        {
            get;
            set;
        }
        public StoreObject Store { get; set; }

        public SectionProductStore productStore
        {
            get;
            set;
        }

        public SectionProductTranslation productTranslation
        {
            get;
            set;
        }

        public string ImageTransform
        {
            get
            {
                try
                {
                    // Looks up this product's family among the store's cached families. A null
                    // Store, a missing store key or no matching family all throw here and end in
                    // the catch, which gives null.
                    return _manager._PRODUCT_ALL_FAMILY_[this.Store.store.StoreID].FirstOrDefault(x => x.productFamily.ProductFamilyID == product.ProductFamilyID).productFamily.ImageTransform;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }

        public List<SectionProductImage> images
        {
            get;
            set;
        }
        public List<SectionProductNutritionalValue> NutritionalValues { get; set; }
        public List<SectionProductAllergenProduct> ProductAllergen { get; set; }
        public List<SectionProductDailyForNextDays> ProductDailyForNextDays { get; set; }
        public List<SectionProductSupplier> ProductSuppliers { get; set; }
        public List<SectionProductDailyTypeProducts> ProductDailyTypeProducts { get; set; }
        public List<SectionProductPackaging> ProductPackagings { get; set; }
        public List<SectionProductProductFamily> ProductFamilies { get; set; }

        public string productStoreName
        {
            get
            {
                if (this.Store != null)
                    return this.Store.entity.Name;
                return null;
            }
        }

        /// <summary>
        /// When set, overrides every other price source in Price.
        /// </summary>
        internal decimal? MenuCost
        {
            get;set;
        }

        ///Quando o produto tem preço definido na loja, pois no produto o preço pode estar definido a 0
        public decimal? Price
        {
            get
            {
                if (this.Store == null)
                    return 0.0m;
                // Order of precedence: MenuCost, then happy hour, then a non-zero store price,
                // then the product's own price. With no MenuCost, no happy hour, a store price of
                // 0 and a product price of 4.50, the result is 4.50; a store price of 3.00 gives
                // 3.00. A happy-hour price is returned as is, even when null.
                bool happyhour = false;
                if (this.Store.HappyHoursActive != null)
                {
                    happyhour = this.Store.HappyHoursActive.Any(x => x.ProductID == product.ProductID);
                }
                //Se tem um preço desse menu
                if (MenuCost != null)
                {
                    return MenuCost;
                }

                if (happyhour)
                {
                    return productStore.PriceHappyHour;
                }
                if (productStore.Price != null && productStore.Price != 0.0m)
                    return productStore.Price;

                return product.Price;
            }
        }

        public string CultureInfo
        {
            get
            {
                return productStore.CultureInfo;
            }
        }

        /// <summary>
        /// Partial copy. The list properties are the same List instances, so adding to a clone's
        /// images changes the original's too. MenuCost, the rating cache, SuggestionOfferQuantity,
        /// the daily, supplier, packaging and family lists, and event subscribers are not carried
        /// over.
        /// </summary>
        public SectionProductObject Clone()
        {
            return new SectionProductObject()
            {
                product = this.product,
                Store = this.Store,
                images = this.images,
                productTranslation = this.productTranslation,
                _manager = this._manager,
                productStore = this.productStore,
                ProductAllergen = this.ProductAllergen,
                NutritionalValues = this.NutritionalValues
            };
        }

        public Manager _manager { get; set; }

        public bool RateProductSimple(int stars, string text, string title)
        {
            // The constant 2 is passed in every Rating call here and in GetRatingsOverall. Keep
            // all of them equal so that rates, unrates and the overall refer to the same kind of
            // item.
            return Rating.Rate(_manager, text, 2, product.ProductID, title, stars);
        }
        public bool RateProduct(List<Rate> rates, string text, string title = "")
        {
            return Rating.Rate(_manager, rates, text, 2, product.ProductID, title);
        }

        public bool UnrateProduct()
        {
            return Rating.Unrate(_manager, 2, product.ProductID);
        }

        public bool IsBestDish { get { return false; } }

        public bool IsMenu
        {
            get
            {
                // Queries SectionProductMenu again on every read, for this product in its own
                // store.
                var menu = SectionProductMenu.get(_manager, product.ProductID, this.Store.store.StoreID);
                return menu != null;
            }
        }
        /// <summary>
        /// Returns null when the product has no menu in that store. The updated level, the menu
        /// name and the min/max counts from GetProductsByMenu are discarded.
        /// </summary>
        public List<SectionProductObject> GetProductsMenuLevel(int level, long storeID)
        {
            var menu = SectionProductMenu.get(_manager, product.ProductID, storeID);
            if (menu == null) return null;
            int minProducts;
            int maxProducts;
            string menuName;
            return SectionProductMenu.GetProductsByMenu(_manager, storeID, null, menu.ProductMenuID, ref level, out menuName, out minProducts, out maxProducts);
        }

        public List<MenuLevel> GetMenu(long storeID)
        {
            return SectionProductMenu.GetMenu(_manager, storeID, product.ProductID);
        }

        public bool IsDailyMenu
        {
            get
            {
                if (product.IsDailyProduct)
                {
                    // Both comparisons are strict and use the device's local clock. With a
                    // 12:00–15:00 window, 14:59 gives true, while 12:00 and 15:00 give false.
                    return DateTime.Now.TimeOfDay > product.GetDailyStartTime() && DateTime.Now.TimeOfDay < product.GetDailyEndTime();
                }
                else
                    return false;
            }
        }

        public bool DailyMenuEnded
        {
            get
            {
                // An empty end time is checked first, so GetDailyEndTime is never called for it.
                // Otherwise the result is true only once a daily product's end time has passed.
                if (string.IsNullOrEmpty(product.DailyEndTime))
                return false;

                if (product.IsDailyProduct)
                {
                    return DateTime.Now.TimeOfDay > product.GetDailyEndTime();
                }
                else
                    return false;
            }
        }

        public RatingOverall GetRatingsOverall()
        {
            // The first call fetches and caches the overall. Later calls on this instance return
            // the cached value even if the ratings change.
            if (ratingOverall == null)
                ratingOverall = Rating.GetRatingsOverall(_manager, 2, product.ProductID);
            return ratingOverall;
        }

        public bool HasStock
        {
            get
            {
                // A null stock means stock is not tracked, and the product counts as available.
                // Without a current cart, the raw store stock must be above zero, so 0 gives
                // false. With a cart, the cart decides.
                if (!productStore.Stock.HasValue) return true;

                if (_manager.CurrentCart == null)
                {
                    if (productStore.Stock.HasValue)
                        return productStore.Stock.Value > 0;

                    return true;
                }
                return _manager.CurrentCart.HasStock(this);
            }
        }

        public decimal StockQuantity
        {
            get
            {
                // Untracked stock reports 0 here even though HasStock reports true for it. Check
                // HasStock or the stock value before treating 0 as sold out.
                if (!productStore.Stock.HasValue) return 0;

                if (_manager.CurrentCart == null)
                {
                    return productStore.Stock.Value;
                }
                return _manager.CurrentCart.StockQuantity(this);
            }
        }

        public int SuggestionOfferQuantity { get; set; }

        public static List<SectionProductObject> GetProducts(Manager manager, StoreObject store, bool forceUpdate = false, bool publishedFamiliesOnly = true)
        {
            // Waits on the async loader through .Result.
            return SectionProductOb.GetProductsAsync(manager, store, forceUpdate, publishedFamiliesOnly).Result;
        }

        public static void UpdateProduct(Manager manager, StoreObject store, long productID)
        {
            SectionProductOb.UpdateProducts(manager, store, productID);
        }

        internal void OnStockChanged(StockChangedArgs eventArgs)
        {
            if(StockChanged != null)
            {
                // The sender is null, so handlers must take everything they need from the
                // arguments.
                StockChanged(null, eventArgs);
            }
        }

        /// <summary>
        /// Devolvolve em minutos o tempo que demora a preparar o produto
        /// </summary>
        /// <returns></returns>
        public int? GetTimeToReady()
        {
            // Looks the product up again in the manager cache rather than using this instance, so
            // cached values are read; this instance when the store's products are not cached.
            List<SectionProductObject> cached;
            var product = (this._manager._PRODUCTS_.TryGetValue(this.productStore.StoreID, out cached) ? cached.FirstOrDefault(x => x.product.ProductID == this.product.ProductID) : null) ?? this;
            // A missing production type or time means the preparation time is unknown, and the
            // result is null.
            if (product.product.ProductionTimeType == null || product.product.ProductionTime == null) return null;

            // Type 1 returns the stored ProductionTime directly as minutes. Any other type counts
            // down to the store's next production time instead.
            if (product.product.ProductionTimeType.Value == 1)
            {
                return product.product.ProductionTime.Value;
            }
            else
            {
                // The whole gap in minutes; a gap of 1 day 2 h 5 min gives 1565. Seconds are
                // dropped, so 30 s gives 0. No next time gives null.
                if (product.productStore.ProductionNextTime > DateTime.Now)
                    return (int)product.productStore.ProductionNextTime.Value.Subtract(DateTime.Now).TotalMinutes;
                return null;
            }
        }

        public List<SectionProductObject> Suggestions
        {
            get
            {
                try
                {
                    // Unfiltered suggestions. Any failure, including a null Store, gives an empty
                    // list, whereas GetSuggestions gives null.
                    return SectionProductSuggestion.Get(_manager, product.ProductID, this.Store.store.StoreID, false, false);
                }
                catch (Exception e)
                {
                    return new List<SectionProductObject>();
                }
            }
        }

        public bool IsModel()
        {
            // A product with a parent is never a model. Otherwise the store's products are loaded
            // through the manager, and the product is a model when at least one cached product
            // names it as parent.
            if (product.ProductParentId != null) return false;

            _manager.GetProducts(_manager.GetStore(this.productStore.StoreID));
            var children = _manager._PRODUCTS_[this.productStore.StoreID].Where((arg) => arg.product.ProductParentId == this.product.ProductID);
            return children != null && children.Count() > 0;
        }
        public List<SectionProductObject> GetModelChilds()
        {
            _manager.GetProducts(_manager.GetStore(this.productStore.StoreID));
            // Same lookup as IsModel, returned as a list, which is empty when the product has no
            // children.
            return _manager._PRODUCTS_[this.productStore.StoreID].Where((arg) => arg.product.ProductParentId == this.product.ProductID).ToList();
        }
        public List<SectionProductCharacteristic> GetCharacteristics()
        {
            return _manager.GetCharacteristics(this).ToList();
        }
        public List<SectionProductUpgrade> GetProductUpgradeList()
        {
            return _manager.GetProductUpgradeList(this).ToList();
        }
        public long? GetProductUpgrade()
        {
            return _manager.GetProductUpgrade(this);
        }
        public SectionProductUpgrade GetProductUpgradeObject()
        {
            // First entry of the upgrade list, or null when the list is empty.
            return GetProductUpgradeList().FirstOrDefault();
        }

        public decimal? GetProductUpgradeValueDiference()
        {
            // A null upgrade ID is mapped to -1, so an ID of -1 is handled the same as no upgrade.
            long productUpgradeId = GetProductUpgrade() ?? -1;
            if (productUpgradeId == -1) return null;
            if (productUpgradeId == this.product.ProductID) return (0m);
            SectionProductObject product = _manager._PRODUCTS_[productStore.StoreID].Where(x => x.product.ProductID == productUpgradeId)?.FirstOrDefault();
            if (product == null) return null;
            // Price gap floored at 0, with a null price counting as 0. An upgrade at 7.00 against
            // this product at 5.50 gives 1.50, and an upgrade at 4.00 gives 0.
            var value = (product.Price ?? 0) - (this.Price ?? 0);
            return value > 0 ? value : 0;
        }

        public decimal? DiscountValue
        {
            get
            {
                // No store or store settings gives 0. A negative discount is clamped to 0, and a
                // null discount stays null.
                if (Store == null || productStore == null)
                    return 0;
                if (productStore.Discount != null && productStore.Discount < 0)
                    return 0;
                return productStore.Discount;
            }
        }

        public decimal? PriceBeforeDiscount
        {
            get
            {
                // Adds the discount back onto the current price: a price of 8.00 with a 2.00
                // discount gives 10.00. A null or zero price gives 0 whatever the discount, and a
                // null discount adds nothing.
                var price = this.Price;
                if (price == null || price == 0)
                    return 0;
                return price + (DiscountValue ?? 0);
            }
        }
        /// <summary>
        /// Apenas retorna sugestões de produtos que contenham a quantidade de ofertas maior ou igual a quantidade que foi adicionada
        /// Ex: produto a -> Sugestões: c (2),b(3),f(1), Se comprar duas unidades de a, só mostra as sugestões de c e f
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SectionProductObject> GetSuggestions(bool filterAvailable = false, bool excludedFreeQuantity = false)
        {
            try
            {
                // Any exception, such as a null Store, gives null after the catch.
                return SectionProductSuggestion.Get(_manager, product.ProductID, this.Store.store.StoreID, filterAvailable, excludedFreeQuantity);
            }
            catch (Exception e)
            {

            }
            return null;
        }
        /// <summary>
        /// Retorna se existe ingredientes disponiveis para o produto
        /// </summary>
        /// <returns></returns>
        public bool HasIngredients(List<long> excludedTypeIngredients = null)
        {
            try
            {
                List<SectionProductIngredient> ListIngredients;

                // No ingredients cached for the store means none. After that, if any template in
                // use disallows modifiers, ingredients are hidden altogether.
                if (!_manager._PRODUCT_INGREDIENT_.TryGetValue(this.Store.store.StoreID, out ListIngredients))
                    return false;

                if (_manager != null && _manager.UsedProductTemplates?.Any((x) => !x.AllowModifiers) == true)
                {
                    return false;
                }

                var ingredients = ListIngredients.Where(query => query.ProductID == this.product.ProductID);
                if (excludedTypeIngredients != null && ingredients != null)
                {
                    // Drops ingredients whose type, cast to an integer, is in the excluded list.
                    // Excluding [2] removes every ingredient whose IngredientType casts to 2.
                    ingredients = ingredients.Where(x => !excludedTypeIngredients.Any(y => y == (int)x.IngredientType));
                }

                return ingredients?.Any() == true;
            }
            catch (Exception e)
            {

            }
            // Errors, including a null Store, count as no ingredients.
            return false;
        }
        /// <summary>
        /// Devolve os ingredientes disponiveis para o produto
        /// </summary>
        /// <returns>Lista de produtos que podem ser ingredientes</returns>
        public IEnumerable<SectionProductIngredient> GetIngredients()
        {
            try
            {
                List<SectionProductIngredient> storeIngredients;

                if (!_manager._PRODUCT_INGREDIENT_.TryGetValue(this.Store.store.StoreID, out storeIngredients))
                    return null;

                List<SectionProductObject> storeProducts;
                if (!_manager._PRODUCTS_.TryGetValue(this.Store.store.StoreID, out storeProducts))
                    return null;

                var ingredients = storeIngredients.Where(query => query.ProductID == this.product.ProductID);

                // An empty match is returned before the template check, so a product without
                // ingredients gets an empty sequence rather than null.
                if (!ingredients.Any())
                    return ingredients;

                if (_manager != null && _manager.UsedProductTemplates?.Any((x) => !x.AllowModifiers) == true)
                {
                    return new List<SectionProductIngredient>();
                }

                // Builds fresh entries instead of returning the cached ones, so quantity starts at
                // 0 on each call. Ingredients whose product is missing from the store's product
                // cache are left out.
                List<SectionProductIngredient> availableIngredients = new List<SectionProductIngredient>();
                foreach (SectionProductIngredient productIngredient in ingredients)
                {
                    SectionProductObject ingredientProduct = storeProducts.FirstOrDefault(query => query.product.ProductID == productIngredient.ProductIngredientID);
                    if (ingredientProduct != null)
                    {
                        // An ingredient of type Without gets a MaxQuantity of 1, while the others
                        // keep their configured maximum.
                        SectionProductIngredient ingredient = new SectionProductIngredient()
                        {
                            ProductID = productIngredient.ProductID,
                            ProductIngredientID = productIngredient.ProductIngredientID,
                            Ingredient = ingredientProduct,
                            MaxQuantity = productIngredient.IngredientType == SectionProductIngredient.TypeEnum.Without ? 1 : productIngredient.MaxQuantity,
                            quantity = 0,
                            Type = productIngredient.Type,
                            GroupTag = productIngredient.GroupTag
                        };

                        availableIngredients.Add(ingredient);
                    }
                }
                return availableIngredients;
            }
            catch (Exception e)
            {

            }
            // Reached when the catch runs, for example on a null Store, and gives null, as a
            // missing store cache does.
            return null;
        }

        public bool IsVoucherLink()
        {
            // Compares ProductType with the string "100". A null product gives false.
            return this.product?.ProductType == "100";
        }

        public static void SetAvailable(Manager manager, long storeID, long productID, bool? available)
        {
            try
            {
                // Changes the cached instance in place and raises ProductChanged only when the
                // value differs, so repeating a call with the same value fires nothing. A store or
                // product not in the cache is ignored, as is any exception.
                if (manager._PRODUCTS_.TryGetValue(storeID, out List<SectionProductObject> list))
                {
                    var product = list.Where(x => x.product.ProductID == productID).FirstOrDefault();
                    if (product != null)
                    {
                        if (product.product.Available != available)
                        {
                            product.product.Available = available;
                            product.ProductChanged?.Invoke(product, null);
                        }
                    }
                }
            }catch(Exception e)
            {

            }
        }
    }

    public class SectionProductDailyStock
    {
        public long ProductID
        {
            get;
            set;
        }

        public decimal Stock
        {
            get;
            set;
        }
    }

    public class SectionProductPackaging
    {
        public long ProductID { get; set; }
        public long PackagingProductID { get; set; }
        public int Quantity { get; set; }
    }
}
