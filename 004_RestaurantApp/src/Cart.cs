/*
 * Holds a restaurant order for one store: either product lines or booked resources, plus client,
 * loyalty, discount and payment details. Products enter through the Add overloads, which all lead
 * to the full Add. It checks stock and per-request limits, then works out from the latest line
 * whether a menu is still being filled and at which level. It then opens a new menu line, places
 * the product as a child of the open menu, merges it into a matching line, or adds a plain line.
 * After each addition the next level's choices are returned, a single choice is added
 * automatically, and CartChanged is raised for added lines and for later changes to them. Totals
 * and counts are computed on read from Lines or Resources, and the manager must be set before
 * store or menu lookups work.
 */
using RestaurantApp.Model;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        CartReservation reservation;
        public DeliveryTypeEnum DeliveryType;
        private string ResponseToken;
        /// <summary>
        /// Source of store, product-family and menu data; it is null after the parameterless
        /// constructor, so Store, StoreName and Add need the store constructor or a later
        /// assignment.
        /// </summary>
        internal Manager manager;
        private long storeId = 0;
        public List<CartResourceItem> ResourcesParsed;
        private MobilePayment mobilePayment = null;
        bool ConfirmingPayment = false;

        #region Events

        /// <summary>
        /// Raised through OnCartChanged with Added when an Add puts a line in Lines, and with
        /// Modified when an added line reports CartItemChanged.
        /// </summary>
        public event EventHandler<CartChangedEventArgs> CartChanged;

        public event EventHandler PaymentCompleted;

        #endregion

        #region Parameters
        public CartDelivery delivery { get; set; }
        public string PhoneNumberForNotification { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountLoyalty { get; set; }
        public decimal DiscountInPercentage { get; set; }
        public decimal DiscountLoyaltyPaymethod { get; set; }
        public DateTime? Date { get; private set; }
        public DateTime? OrderDateTime { get; private set; }
        public long? ClientID { get; private set; }
        public bool IsClientUser { get; private set; }

        public int? Workstation { get; private set; }
        public DiscountTypeEnum DiscountType { get; set; }

        public bool UseLoyaltyTaxNumber { get; set; }

        public string WinRestRequest { get; set; }
        public string WinrestAccumulator { get; set; }

        public long? ProcessID { get; set; }
        public int ItemsID { get; set; }
        public string Callback { get; private set; } = "";

        public string CultureInfo
        {
            get
            {
                // Falls back to pt-PT when the store, its store record or its culture is missing.
                return Store?.store?.CultureInfo ?? "pt-PT";
            }
        }
        #endregion

        #region Cart

        public Guid ID { get; private set; }
        public long StoreId
        {
            get
            {
                return storeId;
            }
            set
            {
                storeId = value;
            }
        }
        public CartTypeEnum CartType
        {
            get
            {
                // Any resource makes this a resource cart, so Total, Count and CountLines then
                // ignore Lines.
                return Resources.Count == 0 ? CartTypeEnum.Products : CartTypeEnum.Resources;
            }
        }
        public StoreObject Store
        {
            get
            {
                StoreObject st;
                // Reads the manager's store cache first and calls GetStore only on a miss.
                if (!manager._STORES_.TryGetValue(StoreId, out st))
                    return manager.GetStore(StoreId, false);
                return st;
            }
        }
        public string StoreName
        {
            get
            {
                // An unset store id of 0 gives an empty name; otherwise it always goes through
                // GetStore rather than the cache used by Store.
                if (StoreId != 0)
                    return manager.GetStore(StoreId, false).entity.Name;
                return "";
            }
        }
        public int LineCount
        {
            get;
            set;
        }
        public List<CartItem> Lines
        {
            get;
            private set;
        }
        public List<CartItem> LinesParsed
        {
            get;
            set;
        }
        public List<CartResourceItem> Resources
        {
            get;
            private set;
        }
        List<CurrentMenu> MenuQueue
        {
            get;
            set;
        }
        #endregion

        #region Parameters Cart
        /// <summary>
        /// Each Add whose product has suggestions appends a pair of that product and its
        /// suggestions; nothing here removes entries, so the same product can appear more than
        /// once.
        /// </summary>
        public List<KeyValuePair<SectionProductObject,IEnumerable<SectionProductObject>>> SuggestionProductsPending { get; set; } = new List<KeyValuePair<SectionProductObject, IEnumerable<SectionProductObject>>>();
        public string ClientTaxNumber { get; set; }
        public string clientName { get; set; }
        public string clientAddress { get; set; }
        public string ClientExtraInfo { get; set; }
        public string ClientLoyaltyCard { get; set; }
        public string LoyaltyCard { get; set; }
        public string LoyaltyToken { get; set; }
        public string LoyaltyPrint { get; set; }

        public int? LoyaltySistemGateway { get; set; }
        public string LoyaltyPromotionCode { get; set; }

        private string LoyaltyVouchersToRebate { get; set; }
        public List<string> LoyaltyVouchersToRebateArray
        {
            get
            {
                if (LoyaltyVouchersToRebate == null)
                    return new List<string>();
                // Splits the comma list and drops invalid vouchers; Except also removes
                // duplicates, so A,A,B with B invalid gives [A]. Entries are not trimmed, so a
                // space after a comma stays in the next voucher.
                return LoyaltyVouchersToRebate.Split(',').ToList().Except(InvalidVouchersArray).ToList();
            }
        }

        private string InvalidVouchers { get; set; }
        public List<string> InvalidVouchersArray
        {
            get
            {
                // A null list reads as empty, so the voucher list above then excludes nothing.
                if (InvalidVouchers == null)
                    return new List<string>();
                return InvalidVouchers.Split(',').ToList();
            }
        }

        public decimal? LoyaltyValueToRebate { get; set; }
        public string LoyaltyExtraInfo { get; set; }

        public List<string> LoyaltyPrizesToRebate { get; set; }
        public CardInformation LoyaltyCardInformation { get; set; }

        public PaymentMethodStore PayMethod { get; set; }

        public StatusCartEnum StatusCart { get; private set; }
        public long? RequestNumber { get; private set; }
        public long? TransactionId { get; set; }
        public string ExternalAccumulator { get; set; }

        public long? CurrentPaymentId { get; set; }
        public string Usertoken { get; set; }


        public string MBWayPhone { get; set; }
        public string ShortTransactionId { get; set; }

        public bool IsKiosk { get; set; }


        public string ClientNameAlias { get; set; }

        public string QRCodeTransactionId
        {
            get
            {
                // Without a transaction this is an empty string; otherwise the address joins the
                // store's StoreID and the transaction id, which needs Store.store to be loaded.
                if (this.TransactionId == null)
                    return "";

                return "https://restaurants.booking.example/" + this.Store.store.StoreID + "/" + this.TransactionId;
            }
        }
        public int? CTTOnline { get; set; }

        public string LastValidationMessage { get; set; }
        #endregion

        #region Calculated Variables

        public decimal Total
        {
            get
            {
                // Each line or resource supplies its own Total; which collection is summed follows
                // CartType.
                return CartType == CartTypeEnum.Products ? Lines.Sum(x => x.Total) : Resources.Sum(x => x.Total);
            }
        }

        public decimal TotalWithDiscount
        {
            get
            {
                // Only DiscountValue is subtracted; Discount, DiscountLoyalty and the other
                // discount fields do not enter this total. Example: Total 12.50 with DiscountValue
                // 2.00 gives 10.50.
                return Total - DiscountValue;
            }
        }

        public decimal TotalParsed
        {
            get
            {
                // Unlike Total, sums both parsed collections whatever the CartType.
                return LinesParsed.Sum(x => x.Total) + ResourcesParsed.Sum(x => x.Total);
            }
        }


        public decimal Count
        {
            get
            {
                // Only top-level lines (no ParentId) count, so menu components are not counted
                // twice: a menu line of quantity 2 with a drink child gives 2. Quantities are
                // summed as decimals, so 0.5 stays 0.5.
                return CartType == CartTypeEnum.Products ? Lines.Where(x => !x.ParentId.HasValue).Sum(x => x.Quantity) : Resources.Count;
            }
        }
        public decimal CountLines
        {
            get
            {
                // Counts top-level lines rather than quantities: two lines of quantity 3 give 2.
                return CartType == CartTypeEnum.Products ? Lines.Where(x => !x.ParentId.HasValue).Count() : Resources.Count;
            }
        }

        public bool Editable
        {
            get
            {
                // Locked once the cart waits for payment or a loyalty card is attached.
                return StatusCart != StatusCartEnum.WaitingForPayment && string.IsNullOrEmpty(LoyaltyCard);
            }
        }
        #endregion

        #region Others
        public bool LoadSuccess { get; private set; }
        public bool PackagingTax { get; set; }

        public int PaymentAttempts { get; set; }
        #endregion

        #region Constructors
        public Cart()
        {
            // All collections start empty so totals and counts work on a new cart, and each
            // instance gets a fresh random ID.
            Lines = new List<CartItem>();
            LinesParsed = new List<CartItem>();
            ResourcesParsed = new List<CartResourceItem>();
            Resources = new List<CartResourceItem>();

            ID = Guid.NewGuid();
            MenuQueue = new List<CurrentMenu>();
            Discount = 0;
        }

        /// <summary>
        /// Only this constructor sets StatusCart to InProgress and the manager; the parameterless
        /// one leaves StatusCart at its enum default.
        /// </summary>
        public Cart(long storeId, Manager manager) : this()
        {
            StatusCart = StatusCartEnum.InProgress;
            this.manager = manager;
            StoreId = storeId;
        }

        #endregion

        #region Functions
        /// <summary>
        /// Discards every out value of the full Add and returns only the line that was added or
        /// merged.
        /// </summary>
        public CartItem Add(SectionProductObject product, decimal quantity = 1, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false)
        {
            List<SectionProductObject> productsAllow;
            string levelDescription = "";
            List<SectionProductObject> suggestionProducts;

            int maxProducts;
            int minProducts;

            return Add(product, quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts,  observations, ingredients, groupLines);
        }

        /// <summary>
        /// Adds one unit and reports the next menu level's choices and description.
        /// </summary>
        public CartItem Add(SectionProductObject product, out List<SectionProductObject> productsAllow, out string levelDescription, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false)
        {
            return Add(product, 1, out productsAllow, out levelDescription, observations:observations, ingredients: ingredients, groupLines: groupLines);
        }

        /// <summary>
        /// The starting values of these locals are overwritten, since the full Add assigns all its
        /// out arguments.
        /// </summary>
        public CartItem Add(SectionProductObject product, decimal quantity, out List<SectionProductObject> productsAllow, out string levelDescription, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false)
        {
            List<SectionProductObject> suggestionProducts =null;
            int maxProducts =1, minProducts=1;
            return Add(product, quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts, observations, ingredients, groupLines);
        }

        /// <summary>
        /// Returns the new or merged line, or null when a check inside the try fails. productsAllow
        /// lists the next menu level's choices (null when no menu is open), and levelDescription,
        /// minProducts and maxProducts describe that level. linkedId is applied only to top-level
        /// lines.
        /// </summary>
        public CartItem Add(SectionProductObject product, decimal quantity, out List<SectionProductObject> productsAllow, out string levelDescription, out List<SectionProductObject> suggestionProducts, out int minProducts, out int maxProducts, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false, int linkedId = -1, bool excludedFreeQuantity = false)
        {
            {
                WinRestRequest = null;
                levelDescription = "";
                productsAllow = null;
                maxProducts = 1;
                minProducts = 1;
                CartItem newCartItem = null;

                int? currentID = null;
                int currentLevel = 0;

                if (ingredients == null)
                {
                    ingredients = new List<SectionProductIngredient>();
                }

                // Suggestions are looked up and queued before the payment check, so they are
                // recorded even when the add is then refused.
                suggestionProducts = SectionProductSuggestion.Get(manager, product.product.ProductID, StoreId, false, excludedFreeQuantity);
                if (suggestionProducts?.Any() ?? false)
                {
                    var keyValuePair = new KeyValuePair<SectionProductObject, IEnumerable<SectionProductObject>>(product, suggestionProducts);
                    
                    SuggestionProductsPending.Add(keyValuePair);
                }

                // This throw sits outside the try, so it reaches the caller, unlike the quantity
                // checks below.
                if (StatusCart == StatusCartEnum.PaymentBegins)
                    throw new Exception("Cart in payment");

                try
                {
                    // The first product of the same family decides whether stock matters: only
                    // when its family has ProdutionTableValidation set is HasStock required. A
                    // failure throws into the empty catch below, so the caller gets null.
                    var productsFamily = manager._PRODUCT_ALL_FAMILY_[Store.store.StoreID].Where(query => query.productFamily.ProductFamilyID == product.product.ProductFamilyID).ToList();

                    if (productsFamily != null && productsFamily.Count > 0)
                    {
                        if (productsFamily.First().productFamily.ProdutionTableValidation != null && !HasStock(product))
                        {
                            throw new Exception("Invalid Quantity");
                        }
                    }

                    // A failed per-request limit also ends in the empty catch and a null return.
                    if (!ValidateMaxQuantityPerRequest(product, quantity))
                    {
                        throw new Exception("Invalid Quantity");
                    }
                    // The highest Line number, not list order, marks the latest line from which
                    // the open menu is derived.
                    var lastItem = Lines.OrderBy(x => x.Line).LastOrDefault();

                    // currentID becomes the id of the line that opened the menu, and currentLevel
                    // the level to fill next.
                    var currentMenu = GetCurrentMenu(lastItem, out currentID, out currentLevel);

                    // menuGroup is non-null when the product is itself a menu.
                    var menuGroup = SectionProductMenu.get(manager, product.product.ProductID, storeId);


                    // An open menu with nothing to offer at the next level is treated as closed,
                    // so the product is added outside it.
                    if (currentMenu != null && GetProductsByMenu(currentMenu.ProductMenuID, ref currentLevel, out _, out _, out _).Count == 0)
                    {
                        currentID = null;
                        currentMenu = null;
                    }

                    // A menu product with no menu open starts a new top-level menu line at level
                    // 0; currentID is null here because no menu is open.
                    if (menuGroup != null && currentMenu == null)
                    {
                        newCartItem = new CartItem(currentID, product, quantity, null, menuGroup.ProductMenuID, 0, 0, this, observations);
                    }
                    else
                    //Try group lines
                    if (groupLines && currentMenu == null && Lines.Count > 0)
                    {
                        // Merges only into a top-level line whose product equals this one by ==
                        // and whose ingredient quantities match; the existing line is returned and
                        // no Added event is raised.
                        var itemLine = Lines.FirstOrDefault(query => !query.ParentId.HasValue && query.Product == product && SectionProductIngredientListEquals(query.ProductIngredients, ingredients));
                        if (itemLine != null)
                        {
                            itemLine.Quantity = itemLine.Quantity + quantity;
                            productsAllow = null;
                            return itemLine;
                        }
                    }

                    // With a menu open, this call also fills levelDescription, minProducts and
                    // maxProducts for the current level.
                    if (currentMenu != null && GetProductsByMenu(currentMenu.ProductMenuID, ref currentLevel, out levelDescription, out minProducts, out maxProducts).Count > 0)
                    {
                        // Checks whether the product belongs to the open menu at currentLevel,
                        // using the first match.
                        SectionProductMenuProduct menuProductByProduct = SectionProductMenuProduct.getByProductID(manager, product.product.ProductID, currentLevel, storeId).FirstOrDefault();
                        if (menuProductByProduct == null)
                        {
                            // A product not offered at this level becomes a plain line with no
                            // parent or menu.
                            newCartItem = new CartItem(null, product, quantity, null, null, null, null, this, observations);
                        }
                        else
                        {
                            if (menuGroup == null)
                            {
                                // A simple component becomes a child of the menu's opening line at
                                // currentLevel.
                                newCartItem = new CartItem(currentID, product, quantity, null, currentMenu.ProductMenuID, 0, currentLevel, this, observations);
                            }
                            else
                            {
                                // A product that is itself a menu becomes a nested menu. The open
                                // menu and currentLevel go in the arguments that GetCurrentMenu
                                // later reads as ParentMenuId and ParentMenuLevel in submenu mode,
                                // and its own menu starts at level 0.
                                newCartItem = new CartItem(currentID, product, quantity, currentMenu.ProductMenuID, menuGroup.ProductMenuID, currentLevel, 0, this, observations);
                            }
                            // Menu lines take the product's Price, or 0 when it has none,
                            // replacing whatever the constructor set.
                            newCartItem.UnitPrice = product.Price?? 0;
                        }
                    }

                    // Reached when no menu is open, the product is not a menu and no line was
                    // merged.
                    if (newCartItem == null)
                    {
                        newCartItem = new CartItem(currentID, product, quantity, null, null, null, null, this, observations);
                    }


                    // Copies the requested quantities only for ingredients the new line already
                    // lists; unknown ingredient ids are ignored.
                    if (newCartItem.ProductIngredients != null)
                    {
                        foreach (var ingredient in ingredients)
                        {
                            var item = newCartItem.ProductIngredients.FirstOrDefault(query => query.ProductIngredientID == ingredient.ProductIngredientID);
                            if (item != null)
                            {
                                item.Quantity = ingredient.Quantity;
                            }
                        }
                    }


                    if (!newCartItem.ParentId.HasValue && linkedId >= 0)
                    {
                        newCartItem.LinkedLineId = linkedId;
                        linkedId = -1;
                    }

                    Lines.Add(newCartItem);

                    // Recomputed from the new line so the returned choices describe the next
                    // level; after a level-1 component of a three-level menu, that is level 2.
                    currentMenu = GetCurrentMenu(newCartItem, out currentID, out currentLevel);
                    if (currentMenu != null)
                    {
                        productsAllow = GetProductsByMenu(currentMenu.ProductMenuID, ref currentLevel, out levelDescription, out minProducts, out maxProducts);
                    }

                    // newCartItem is local to this call, so the handler reports the right line.
                    newCartItem.CartItemChanged += (a, c) =>
                    {
                        OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Modified, newCartItem));
                    };

                    OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Added, newCartItem));

                    // When only one product can fill the next level, it is added automatically
                    // with the same quantity but no observations or ingredients, and that call's
                    // line and out values are returned instead.
                    if (productsAllow != null && productsAllow.Count == 1)
                    {
                        return Add(productsAllow[0], quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts);
                    }
                }
                catch (Exception ex)
                {
                }

                return newCartItem;
            }
        }

        /// <summary>
        /// Only ingredients with a positive quantity on the existing line count. Existing A=1, B=0
        /// matches requested [A=1], but not [A=2] or [A=1, C=1].
        /// </summary>
        private bool SectionProductIngredientListEquals(List<SectionProductIngredient> allIngredients, List<SectionProductIngredient> ingredientsToMatch)
        {
            var validIngredients = allIngredients.Where(query => query.Quantity > 0).ToList();
            if (validIngredients.Count != ingredientsToMatch.Count)
                return false;

            foreach (var ingredient in ingredientsToMatch)
            {
                if (validIngredients.FirstOrDefault(query => query.ProductIngredientID == ingredient.ProductIngredientID && query.Quantity == ingredient.Quantity) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the highest product level of the last line's menu, or of its parent menu when
        /// submenu is set, and 0 when the line is missing or has no menu. Both out values stay null
        /// and 0.
        /// </summary>
        private int GetLevelCurrentMenu(CartItem lastItem, out int? parentId, out int currentLevel, bool submenu = false)
        {
            SectionProductMenu menu = null;
            parentId = null;
            currentLevel = 0;
            int level = 0;

            if (lastItem == null || !lastItem.MenuId.HasValue)
                return 0;

            if (!submenu)
            {
                menu = SectionProductMenu.getById(manager, (long)lastItem.MenuId, storeId);

                level = SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId).Max(x => x.Level);
            }
            else
            {
                menu = SectionProductMenu.getById(manager, (long)lastItem.ParentMenuId, storeId);

                level = SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId).Max(x => x.Level);
            }
            return level;
        }

        /// <summary>
        /// Finds the menu still being filled after lastItem. It returns that menu, the opening
        /// line's id in parentId and the next level in currentLevel, or null when no menu is open.
        /// </summary>
        private SectionProductMenu GetCurrentMenu(CartItem lastItem, out int? parentId, out int currentLevel, bool submenu = false)
        {
            SectionProductMenu menu = null;
            parentId = null;
            currentLevel = 0;
            int level = 0;
            CartItem parentItem = null;

            if (lastItem == null || !lastItem.MenuId.HasValue)
                return null;

            if (!submenu)
            {
                menu = SectionProductMenu.getById(manager, (long)lastItem.MenuId, storeId);

                if (menu == null)
                    return null;

                // A menu without products can't be filled, so it counts as closed.
                var productsMenu = SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId);
                if (productsMenu == null || productsMenu.Count == 0)
                    return null;


                // The highest level among the menu's products is the last level to fill.
                level = productsMenu.Max(x => x.Level);
            }
            else
            {
                menu = SectionProductMenu.getById(manager, (long)lastItem.ParentMenuId, storeId);

                if(menu == null)
                    return null;

                level = SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId).Max(x => x.Level);
            }

            // The opening line is the latest line that carries this menu at level 0.
            parentItem = Lines
                .Where(x => x.MenuId == menu.ProductMenuID && x.MenuLevel == 0)
                .OrderBy(y => y.Line)
                .LastOrDefault();

            // The last level is filled and the menu is top-level, so nothing is open. Example: a
            // menu with levels 1 to 3 is closed once a level-3 line is the latest.
            if (level == lastItem.MenuLevel && parentItem.ParentId == null)
                return null;


            // A finished nested menu hands control back to the enclosing menu: the latest line
            // sharing the opener's parent is examined with submenu set, which reads its
            // ParentMenuId and ParentMenuLevel.
            if (level == lastItem.MenuLevel && parentItem.ParentId != null)
                return GetCurrentMenu(Lines.Where(x => x.ParentId == parentItem.ParentId).OrderBy(l => l.Line).LastOrDefault(), out parentId, out currentLevel, true);

            parentId = parentItem.Id;

            // The next level is one past the level just filled, so an opener at level 0 leads to
            // level 1.
            if (submenu)
                currentLevel = (int)(lastItem.ParentMenuLevel) + 1;
            else
                currentLevel = (int)(lastItem.MenuLevel) + 1;
            return menu;

        }


        /// <summary>
        /// Adds several products as components at the open menu's current level, then reports the
        /// next level's choices like the full Add; a single product is passed to the full Add
        /// instead.
        /// </summary>
        public void Add(List<SectionProductObject> products, decimal quantity, out List<SectionProductObject> productsAllow, out string levelDescription, out int minProducts, out int maxProducts , string observations = null)
        {
            WinRestRequest = null;
            List<SectionProductObject> suggestionProducts = null;
            if (products.Count == 1)
            {
                Add(products[0], quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts);
                return;
            }
            levelDescription = "";
            maxProducts = 1;
            minProducts = 1;

            productsAllow = null;

            int? currentID = null;
            CartItem newCartItem = null;
            int currentLevel = 0;

            var lastItem = Lines.OrderBy(x => x.Line).LastOrDefault();
            // Needs a menu to be open, since currentMenu is used for every product without a null
            // check.
            var currentMenu = GetCurrentMenu(lastItem, out currentID, out currentLevel);

            foreach (SectionProductObject product in products)
            {
                newCartItem = new CartItem(currentID, product, quantity, null, currentMenu.ProductMenuID, 0, currentLevel, this, observations);
                // A per-iteration copy ties each handler to its own line; capturing newCartItem,
                // which is reassigned, would make every handler report the last line.
                var addedItem = newCartItem;

                Lines.Add(newCartItem);

                newCartItem.CartItemChanged += (a, c) =>
                {
                    OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Modified, addedItem));
                };

                OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Added, newCartItem));
            }

            // The next level is derived from the last product added.
            currentMenu = GetCurrentMenu(newCartItem, out currentID, out currentLevel);
            if (currentMenu != null)
            {
                productsAllow = GetProductsByMenu(currentMenu.ProductMenuID, ref currentLevel, out levelDescription, out minProducts, out maxProducts);
            }

            if (productsAllow != null && productsAllow.Count == 1)
            {
                // A single remaining choice is added automatically, and the line it returns is not
                // used.
                Add(productsAllow[0], quantity, out productsAllow, out levelDescription);
            }
        }
        #endregion
    }
}
