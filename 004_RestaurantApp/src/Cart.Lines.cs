/*
 * Rebuilds, edits and checks the lines of a cart: it restores lines from a past transaction or
 * another cart, adds product and resource lines, checks stock and per-request limits, and removes,
 * replaces or backs out lines, including menu components and linked lines. Reorder and copy load
 * the store's product list, match rows by ProductID, and add a menu only when its child rows,
 * taken in Line order, fit the menu's levels one to one. Most mutating methods first clear
 * WinRestRequest. The removal methods stop when StatusCart is PaymentBegins, but the exception
 * they throw is swallowed, so the call just ends silently. Changes are announced through
 * CartChanged with a null sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        /// <summary>
        /// Adds one CartItem for every transaction row, child rows included, with no stock check
        /// and no CartChanged event. The unit price is recovered from the row total: Total 9 with
        /// Quantity 3 gives a unit price of 3. A product missing from the store list reaches
        /// CartItem as null.
        /// </summary>
        public void ReOrder(RestaurantApp.Model.Transaction transaction)
        {
			this.WinRestRequest = null;
            CartItem line = null;
            List<RestaurantApp.Model.SectionProductObject> products = manager.GetProducts(this.Store, true, false);
            foreach (var product in transaction.Products)
            {
                line = new CartItem(product.ParentLine, products.FirstOrDefault(query => query.product.ProductID == product.ProductId),
                                    product.Quantity, product.Total / product.Quantity, this);

                this.Lines.Add(line);
            }
        }

        /// <summary>
        /// Returns null when there are no child rows. Otherwise it returns the product's full
        /// ingredient list, where each ingredient whose ProductIngredientID equals a child row's
        /// ProductId takes that row's quantity, truncated to int (2.7 becomes 2). Child rows that
        /// match no ingredient are ignored.
        /// </summary>
        private List<RestaurantApp.Model.SectionProductIngredient> GetIngredientsForReorder(IEnumerable<RestaurantApp.Model.TransactionItem> ingredientes,RestaurantApp.Model.SectionProductObject product)
        {
            List<RestaurantApp.Model.SectionProductIngredient> productIngredients = null;
            
            if (ingredientes.Any())
            {
                productIngredients = product.GetIngredients().ToList();
                foreach (var pi in ingredientes)
                {
                    var ingredient =  productIngredients.Where(x => x.ProductIngredientID == pi.ProductId).FirstOrDefault();
                    if(ingredient != null)
                        ingredient.Quantity = (int)pi.Quantity;
                }
            }
            return productIngredients;
        }

        /// <summary>
        /// Only top-level rows drive the loop, and their children are handled below. Rows whose
        /// product is not in the store list are skipped without notice, and everything goes through
        /// Add rather than straight into Lines.
        /// </summary>
        public void ReOrder_v2(RestaurantApp.Model.Transaction transaction)
        {
			this.WinRestRequest = null;
            List<RestaurantApp.Model.SectionProductObject> products = manager.GetProducts(this.Store, true, false);

            foreach (var product in transaction.Products.Where(x=> !x.ParentLine.HasValue))
            {
                var prod = products.Where(x => x.product.ProductID == product.ProductId).FirstOrDefault();
                if (prod != null)
                {
                    if (!prod.IsMenu)
                    {
                        // For a plain product, its child rows are read as ingredient choices.
                        var productsPackages = transaction.Products.Where(x => x.ParentLine == product.Line);
                        var productIngredients = GetIngredientsForReorder(productsPackages,prod);
                        this.Add(prod, product.Quantity, ingredients: productIngredients);
                    }
                    
                    else 
                    {
                        // Components are ordered by Line so that the i-th row is checked against
                        // the i-th level returned by GetMenu. A menu with three levels needs
                        // exactly three child rows; with two rows the whole menu is skipped.
                        var subProds = transaction.Products.Where(x => x.ParentLine == product.Line).OrderBy(x => x.Line).ToArray();
                        var levels = prod.GetMenu(this.StoreId);
                        if (levels.Count() == subProds.Count())
                        {
                            // Any component that is not offered at its level drops the whole menu,
                            // so a menu is never added partly.
                            bool menuItemOk = true;
                            for (int i = 0; i < subProds.Count(); i++)
                            {
                                if (levels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault() == null){ 
                                    
                                    menuItemOk = false;
                                    break;
                                }
                            }

                            if (menuItemOk)
                            {
                                // The menu's ingredients are read from the same child rows as its
                                // components; only rows whose ProductId matches one of its
                                // ingredient IDs change a quantity.
                                var productsPackages = transaction.Products.Where(x => x.ParentLine == product.Line);
                                var productIngredients = GetIngredientsForReorder(productsPackages, prod);
                                this.Add(prod, product.Quantity, ingredients: productIngredients);

                                for (int i = 0; i < subProds.Count(); i++)
                                {
                                    var menuItem = levels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault();
                                    var productSelected = products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault();

                                    // Each component's own child rows are its ingredient rows. The
                                    // component is added with the menu row's quantity, not its
                                    // own, and uses the level's product object.
                                    var componentPackages = transaction.Products.Where(x => x.ParentLine == subProds[i].Line);
                                    productIngredients = GetIngredientsForReorder(componentPackages, menuItem);
                                    this.Add(menuItem, product.Quantity, ingredients: productIngredients);

                                }
                            }

                        }
                    }
                }
            } 
        }

        // Return true id copying was made in full, false if partial.
        public static bool CopyCart(Manager manager, StoreObject newStore, List<CartItem> lines)
        {
            // Products whose Available is explicitly false are excluded, while a null Available
            // still counts as available. Lines go into manager.CurrentCart, and the final count
            // compares every line in that cart, including any that were there before the call,
            // with the source list.
            var products = manager.GetProducts(newStore, true, false).Where(x => x.product.Available != false);
            foreach (var item in lines.Where(x=> !x.ParentId.HasValue))
            {
                var prod = products.Where(x => x.product.ProductID == item.ProductId).FirstOrDefault();
                if (prod != null)
                {
                    if (!prod.IsMenu)
                    {
                        manager.CurrentCart.Add(prod, item.Quantity, ingredients: item.ProductIngredients);

                    }
                    else
                    {              
                            // Components are found through ParentId == Id and matched to menu
                            // levels in Line order, with the same all-or-nothing check as
                            // ReOrder_v2.
                            var subProds = lines.Where(x => x.ParentId == item.Id).OrderBy(x => x.Line).ToArray();
                            var levels = prod.GetMenu(newStore.store.StoreID);
                            if (levels.Count() == subProds.Count())
                            {
                                bool menuItemOk = true;
                                for (int i = 0; i < subProds.Count(); i++)
                                {
                                    if (levels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault() == null)
                                    {
                                        menuItemOk = false;
                                        break;
                                    }
                                }

                                if (menuItemOk)
                                {
                                manager.CurrentCart.Add(prod, item.Quantity, ingredients: item.ProductIngredients);

                                    for (int i = 0; i < subProds.Count(); i++)
                                    {
                                        // Each component takes the parent line's quantity and the
                                        // ingredients already chosen on the source component line.
                                        manager.CurrentCart.Add(levels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault(), item.Quantity, ingredients: subProds[i].ProductIngredients);
                                }
                                }
                            }
                    }
                }
            } return manager.CurrentCart.Lines.Count == lines.Count;
        }

        /// <summary>
        /// Adds a single unit at a given price, setting both UnitPrice and PVPvalue to it. It skips
        /// stock checks, does not clear WinRestRequest and raises no event.
        /// </summary>
        public void Add(SectionProductObject product, decimal PVPvalue)
        {
            var line = new CartItem(null, product, 1, parentMenuId: null, menuId: null, parentLevel: null, level: null, cart: this, observations: null)
            {
                UnitPrice = PVPvalue,
                PVPvalue = PVPvalue
            };
            Lines.Add(line);
        }

        /// <summary>
        /// A resource booking can only be added while the cart has no product lines; otherwise it
        /// returns null. Its price comes from the first Selected period of the matrix's resource.
        /// </summary>
        public CartResourceItem Add(ResourceMatrix resourceMatrix, ResourcePeriod resourcePeriod, DateTime startingTime, DateTime endingTime)
        {
            this.WinRestRequest = null;

            if (Lines.Count > 0)
                return null;

            var line = new CartResourceItem(this,resourceMatrix, resourcePeriod, startingTime, endingTime,
                                 resourceMatrix.Resource.ResourcesPeriod.Where(x => x.Selected).FirstOrDefault().Price);
            Resources.Add(line);
            this.OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Added, (SectionProductObject)null));
            return line;
        }

        /// <summary>
        /// Validates if there is enough stock to add more xxx products to the cart depending of the products existing in it
        /// </summary>
        internal bool HasStock(SectionProductObject product)
        {
            // quantity is the one unit about to be added. With Stock 5 and matching lines summing
            // to 4, 5 - 4 = 1 > 0, so the answer is true; with lines summing to 5 it is false.
            int quantity = 1;
			if (!product.productStore.Stock.HasValue && !product.product.MaxQuantityPerRequest.HasValue)
			{
				return true; //Estockamento infinito nao tem limite
			} else {
				// Lines sharing the StockID (without one, the product) draw on the same stock, so
				// their quantities add up.
				decimal qnt = this.Lines.Where(x => product.productStore.StockID != null ? x.Product.productStore.StockID == product.productStore.StockID : x.ProductId == product.product.ProductID).Sum(s => s.Quantity);
				if (!product.productStore.Stock.HasValue) {
					// qnt <= Max - 1 is the same test as qnt + 1 <= Max: with no stock and Max 3,
					// lines summing to 2 pass and lines summing to 3 fail. A Max of 0 counts as a
					// limit here and always fails.
					return qnt <= (product.product.MaxQuantityPerRequest - quantity);
				} else if ((product.productStore.Stock - qnt) > 0) {
					if (product.product.MaxQuantityPerRequest.HasValue) {
						return qnt <= (product.product.MaxQuantityPerRequest - quantity);
					}
					else
						return true;
				}
			}
			return false;
        }

        /// <summary>
        /// A limit that is null or not above zero counts as no limit, and stock is not checked
        /// here. With max 5 and 3 already in the cart, adding 2 passes (5 &lt;= 5) but adding 3
        /// fails.
        /// </summary>
        public bool ValidateMaxQuantityPerRequest(SectionProductObject product, decimal quantity)
        {
            if (product.product.MaxQuantityPerRequest.GetValueOrDefault() > 0)
            {
                var productsQnt = product.productStore.StockID != null
                              ? Lines.Where(x => x.Product.productStore.StockID == product.productStore.StockID).Sum(s => s.Quantity)
                              : Lines.Where(x => x.Product.product.ProductID == product.product.ProductID).Sum(s => s.Quantity);
                return (productsQnt + quantity) <= product.product.MaxQuantityPerRequest;
            }
            return true;
        }


        /// <summary>
        /// Returns the stock avaialble for a product
        /// </summary>
        internal decimal StockQuantity(SectionProductObject product)
        {
            // The result is what is left to take: Stock 10 with lines summing to 4 gives 6. It can
            // go negative if the lines exceed the limit, and a fully used limit also yields 0.
            if (!product.productStore.Stock.HasValue && !product.product.MaxQuantityPerRequest.HasValue)
                return 0; //Arcane conventio for infinite stock representation
            decimal quantity = this.Lines.Where(x => product.productStore.StockID != null ? x.Product.productStore.StockID == product.productStore.StockID : x.ProductId == product.product.ProductID).Sum(s => s.Quantity);
            // Without stock, the per-request limit is what is left to take.
            return (product.productStore.Stock ?? product.product.MaxQuantityPerRequest).Value - quantity;

        }

        /// <summary>
        /// Passes through to SectionProductMenu with this cart's manager, storeId and the cart
        /// itself; level is passed by ref, so the callee may change it.
        /// </summary>
        public List<RestaurantApp.Model.SectionProductObject> GetProductsByMenu(long menuId, ref int level, out string levelDescription, out int minProducts, out int maxProducts)
        {   
            return RestaurantApp.Model.SectionProductMenu.GetProductsByMenu(this.manager, this.storeId, this, menuId, ref level, out levelDescription, out minProducts, out maxProducts);
        }

        /// <summary>
        /// Any exception inside, including the payment guard, is caught and discarded, so a refused
        /// removal leaves the cart unchanged without telling the caller.
        /// </summary>
        public void Remove(CartItem item, bool runUpdate = true, bool removeLinkedLines = false)
        {
			this.WinRestRequest = null;
            try
            {
                if (StatusCart == StatusCartEnum.PaymentBegins)
                    throw new System.Exception("Cart in payment");

                item.Remove();
                Lines.Remove(item);

                // Children are looked up after the parent has left Lines, and ToList takes a
                // snapshot because each recursive Remove changes Lines. The recursion also reaches
                // grandchildren, and runUpdate false keeps their events quiet.
                List<CartItem> childs = this.Lines.Where(x => x.ParentId.HasValue && x.ParentId.Value == item.Id).ToList();
                if (childs != null && childs.Any())
                {
                    foreach (var child in childs)
                    {
                        Remove(child, runUpdate: false, removeLinkedLines: removeLinkedLines);
                    }
                }

                if (removeLinkedLines)
                {
                    // Lines linked through LinkedLineId are removed only on request, recursively
                    // with the same flag.
                    List<CartItem> followers = this.Lines.Where(x => x.LinkedLineId.HasValue && x.LinkedLineId.Value == item.Id).ToList();
                    if (followers != null && followers.Any())
                    {
                        foreach (var follower in followers)
                        {
                            Remove(follower, runUpdate: false, removeLinkedLines: removeLinkedLines);
                        }
                    }
                }

                // Pending suggestions whose key product has the removed line's ProductID are
                // dropped, working on a snapshot so the collection can be changed inside the loop.
                if (this.SuggestionProductsPending.Count > 0)
                {
                    foreach (var suggestionItem in this.SuggestionProductsPending.Where(x => x.Key.product.ProductID == item.ProductId).ToList())
                    {
                            this.SuggestionProductsPending.Remove(suggestionItem);
                    }
                }

               
                // Only the outermost call raises Removed, so one removal of a parent produces one
                // event.
                if (runUpdate)
                    this.OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Removed, item));

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Tells the resource's zone that its matrix changed so the zone can update, then raises a
        /// Removed event with no product.
        /// </summary>
        public void Remove(CartResourceItem item, bool runUpdate = true)
        {
			this.WinRestRequest = null;
            try
            {
                if (StatusCart == StatusCartEnum.PaymentBegins)                
                    throw new System.Exception("Cart in payment");                

                this.Resources.Remove(item);
                item.resourceMatrix.Zone.OnMatrixChanged(EventArgs.Empty);
                this.OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Removed, (SectionProductObject)null));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The out values default to one product minimum and maximum with no level text. On an
        /// empty cart the index throws, the catch swallows it, and the method returns null.
        /// </summary>
        public List<RestaurantApp.Model.SectionProductObject> RemoveLast(out string levelDescription, out List<RestaurantApp.Model.SectionProductObject> removed, out int minProducts, out int maxProducts)
        {
			this.WinRestRequest = null;

            levelDescription = null;
            List<RestaurantApp.Model.SectionProductObject> nextProducts = null;
            removed = null;
            maxProducts = 1;
            minProducts = 1;
            try
            {
                if (StatusCart == StatusCartEnum.PaymentBegins)
                    throw new System.Exception("Cart in payment");

                // The last line is removed; when it belongs to a menu, its own child lines are
                // removed with it.
                var item = Lines[Lines.Count - 1];
                removed = new List<RestaurantApp.Model.SectionProductObject>() { item.Product };
                // A menu component being removed yields that level's product list, so the caller
                // can offer the choice again.
                if (item.ParentId != null)
                {
                    var level = item.MenuLevel.Value;
                    nextProducts = this.GetProductsByMenu(item.MenuId.Value, ref level, out levelDescription, out minProducts, out maxProducts);
                    foreach (var itemToRemove in Lines.Where(x => x.ParentId == item.Id).ToList())
                    {
                        itemToRemove.Remove();
                        Lines.Remove(itemToRemove);
                        if (this.SuggestionProductsPending.Count > 0)
                        {
                            foreach (var suggestionItem in this.SuggestionProductsPending.Where(x => x.Key.product.ProductID == itemToRemove.ProductId).ToList())
                                this.SuggestionProductsPending.Remove(suggestionItem);
                        }
                    }
                    item.Remove();
                    Lines.Remove(item);
                }
                else
                {
                    item.Remove();
                    Lines.RemoveAt(Lines.Count - 1);
                    if (this.SuggestionProductsPending.Count > 0)
                    {
                        foreach (var itemToRemove in this.SuggestionProductsPending.Where(x => x.Key.product.ProductID == item.ProductId).ToList())
                            this.SuggestionProductsPending.Remove(itemToRemove);
                    }

                }
                // Keeps backing out while nothing is left to choose: if the freed level offers
                // exactly one product, or the removed line sat at menu level 0, the previous line
                // is removed too. The recursive call overwrites every out value, and the event
                // below is raised only when the recursion stops.
                if ((nextProducts != null && nextProducts.Count == 1) || (item.ParentId != null && item.MenuLevel.Value == 0))
                    return RemoveLast(out levelDescription, out removed, out minProducts, out maxProducts);
                {
                    this.OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Removed, item));
                }
            }
            catch (Exception ex)
            {
            }

            return nextProducts;

        }
        /// <summary>
        /// Returns null when the line is not part of a menu. selectedProducts holds the products of
        /// every line with the same parent and menu level.
        /// </summary>
        public List<RestaurantApp.Model.SectionProductObject> GetMenuProductsForReplace(CartItem item,
                                    out string levelDescription, out int minProducts, out int maxProducts, out List<RestaurantApp.Model.SectionProductObject> selectedProducts, 
                                    out RestaurantApp.Model.SectionProductObject menu)
        {
            levelDescription = "";
            minProducts = 1;
            maxProducts = 1;
            selectedProducts = null;
            menu = null;
            if (!item.MenuId.HasValue)
                return null;

            selectedProducts = this.Lines.Where(x => ( x.ParentId == item.ParentId && x.MenuLevel == item.MenuLevel)).Select(i => i.Product).ToList();
            CartItem currentItem = null;
            do
            {
                // Climbs the ParentId chain until it reaches a line with no parent, which is the
                // menu itself. First throws if a parent line is missing.
                currentItem = this.Lines.Where(x => x.Id == (currentItem == null ? item.ParentId : currentItem.ParentId)).First();
            } while (currentItem.ParentId.HasValue);
            menu = currentItem.Product;

            var level = item.MenuLevel.Value;
            return this.GetProductsByMenu(item.MenuId.Value, ref level, out levelDescription, out minProducts, out maxProducts);
        }

        /// <summary>
        /// Each child removal raises its own Removed event before the Modified event for the
        /// swapped product. The return value is always null.
        /// </summary>
        public List<RestaurantApp.Model.SectionProductObject> Replace(CartItem item, RestaurantApp.Model.SectionProductObject newProduct)
        {
            this.WinRestRequest = null;

            List<RestaurantApp.Model.SectionProductObject> nextProducts = null;
            foreach (var itemToRemove in this.Lines.Where(x => x.ParentId == item.Id).ToList())
            {
                this.Remove(itemToRemove, runUpdate : true);
            }
            item.Product = newProduct;
            this.OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Modified, item));

            return nextProducts;
        }

		/// <summary>
		/// The null check skips raising when nobody is subscribed, and subscribers receive null as
		/// the sender.
		/// </summary>
		public void OnCartChanged(CartChangedEventArgs eventArgs)
		{
			if (CartChanged != null)
				CartChanged(null, eventArgs);
		}

		internal void OnPaymentCompleted(EventArgs eventArgs)
		{
			if (PaymentCompleted != null)
				PaymentCompleted(null, eventArgs);
		}

        /// <summary>
        /// Changes the cart to a table reservation by dropping delivery data, storing the
        /// reservation details, switching DeliveryType and clearing the manager's QRCode.
        /// </summary>
        public void SetTableReservation(string name, DateTime date, short people, string notes)
        {
            this.delivery = null;
            reservation = new CartReservation
            {
                Date = date,
                Name = name,
                Notes = notes,
                People = people
            };
            this.DeliveryType = DeliveryTypeEnum.TableReservation;
            this.manager.QRCode = null;
        }

		public ValidationResult ValidateParssed()			
		{
			//return OK if there are resources to pay.
			if (Resources.Count > 0)
				return ValidationResult.OK;
			// Checks Total against TotalParsed: a Total of 12.50 against a TotalParsed of 12.00
			// gives TotalIsGreater, and only equal values give OK.
			if (this.Total > this.TotalParsed) return ValidationResult.TotalIsGreater;
				else if (this.Total < this.TotalParsed) return ValidationResult.TotalIsLess;
				else return ValidationResult.OK;
		}
    }
}
