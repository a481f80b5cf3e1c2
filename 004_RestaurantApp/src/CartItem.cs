/*
 * Models one cart line: a product with a quantity, an optional price override, chosen ingredients
 * and a place in a menu tree linked by ParentId. The constructors draw ids and line numbers from
 * counters on the owning Cart and copy the product's ingredient templates from the cart's manager.
 * Ingredient edits and quantity changes both surface through CartItemChanged; quantity changes
 * also cascade to child lines and may raise a stock change on the product. Prices are derived on
 * read: UnitPrice adds paid extras, MenuValue folds in child lines and Total leaves out offered
 * units.
 */
namespace RestaurantApp {
	using System;
	using RestaurantApp.Model;
	using System.Linq;
	using System.Collections.Generic;
	using PCLStorage;

	public class CartItem : GenericObject {
		public event EventHandler CartItemChanged;

		public long? MenuId { get; set; }

		public long? ParentMenuId { get; set; }

		public int? ParentMenuLevel { get; set; }

		public int? MenuLevel { get; set; }

		public int Line { get; set; }

		public decimal? PVPvalue { get; set; }

		public DateTime CreationDate { get; set; }

		public bool DeliveryTax { get; set; }

		public bool PackagingTax { get; set; }

		public int? LinkedLineId { get; set; }

		public decimal QuantityOffer { get; set; }

		public List<SectionProductIngredient> ProductIngredients { get; set; }

		private decimal quantity;

		private Cart cart;

		public CartItem() {

		}

		/// <summary>
		/// Every failure inside is swallowed, so a partly built item can result. Id and Line come
		/// from post-incrementing cart.ItemsID and cart.LineCount, e.g. ItemsID 7 gives this item 7
		/// and leaves the counter at 8.
		/// </summary>
		public CartItem(int? parent_id, SectionProductObject product, decimal quantity,
					 long? parentMenuId, long? menuId, int? parentLevel, int? level, Cart cart, string observations) {
			try {
				this.cart = cart;
				Id = cart.ItemsID++;
				ParentId = parent_id;
				Product = product;
				// The cart is already assigned here, so the full Quantity setter runs its stock
				// check, but no handler has subscribed yet.
				Quantity = quantity;
				ParentMenuId = parentMenuId;
				MenuId = menuId;
				ParentMenuLevel = parentLevel;
				MenuLevel = level;

				// Store ID
				cartId = cart.ID;

				// Line
				this.Line = this.cart.LineCount++;

				// Create Ingredients
				this.CreateIngredients();

				// Creation Date
				CreationDate = DateTime.Now;

				// Observations
				Observations = observations;

				Save();
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Takes an explicit unit price that overrides the product price in UnitPrice, and leaves
		/// all menu links null.
		/// </summary>
		public CartItem(int? parent_id, SectionProductObject product, decimal quantity, decimal unitValue, Cart cart) {
			try {
				Id = cart.ItemsID++;
				ParentId = parent_id;
				Product = product;
				// The cart is still unassigned here, so the setter skips stock checks and child
				// updates; a quantity of 0 returns at once because it equals the default.
				Quantity = quantity;

				this.cart = cart;

				// Null
				this.ParentMenuId = null;
				this.MenuId = null;
				this.ParentMenuLevel = null;
				this.MenuLevel = null;

				// Store ID
				cartId = cart.ID;

				// Line
				Line = cart.LineCount++;

				// Unit Value
				unitPrice = unitValue;

				// Create Ingredients
				this.CreateIngredients();
				// Creation Date
				CreationDate = DateTime.Now;

				Save();
			} catch {
			}
		}

		/// <summary>
		/// Ingredients take ids from the same cart.ItemsID counter as items, so items and
		/// ingredients share one id sequence.
		/// </summary>
		private void CreateIngredients() {
			ProductIngredients = new List<SectionProductIngredient>();
			try {
				// Get a full list of ingredients
				List<SectionProductIngredient> ingredients;
				// A store with no ingredient list leaves ProductIngredients empty rather than
				// null.
				cart.manager._PRODUCT_INGREDIENT_.TryGetValue(cart.StoreId, out ingredients);
				if (ingredients == null) {
					return;
				}

				// Check the ingredients for the currentProduct
				List<SectionProductIngredient> ingredientsOfProduct = (from x in ingredients
													 where x.ProductID == this.Product.product.ProductID
													 select x).ToList();
				if (ingredientsOfProduct == null) {
					return;
				}

				// For each ingredient, create the object
				foreach (SectionProductIngredient ing in ingredientsOfProduct) {
					// Templates whose ingredient product can't be resolved in the store are
					// skipped.
					SectionProductObject ingredientProduct = cart.manager.GetProduct(cart.Store, ing.ProductIngredientID);
					if (ingredientProduct == null) {
						continue;
					}

					// Each copy starts unchosen with quantity 0; a Without ingredient is capped at
					// 1, so it can only be switched on or off.
					SectionProductIngredient newIngr = new SectionProductIngredient {
						Id = cart.ItemsID++,
						ProductID = ing.ProductID,
						ProductIngredientID = ing.ProductIngredientID,
						Ingredient = ingredientProduct,
						MaxQuantity = (ing.IngredientType == SectionProductIngredient.TypeEnum.Without ? 1 : ing.MaxQuantity),
						quantity = 0,
						Type = ing.Type,
						GroupTag = ing.GroupTag
					};
					// Forwarding the ingredient's change event makes any ingredient edit raise
					// this item's CartItemChanged.
					newIngr.CartItemIngredientChanged += NewIngr_CartItemIngredientChanged;
					ProductIngredients.Add(newIngr);
				}
			} catch (Exception) {
			}

		}

		private void NewIngr_CartItemIngredientChanged(object sender, EventArgs e) {
			this.OnCartItemChanged(EventArgs.Empty);
		}

		private decimal? unitPrice;

		/// <summary>
		/// The base price is the explicit unitPrice if set, else the product price, else 0; chosen
		/// Extra ingredients add price times quantity. E.g. a product at 8.00 with an extra at 1.50
		/// taken twice gives 11.00. Any exception yields 0.
		/// </summary>
		public decimal UnitPrice {
			get {
				try {
					decimal extraValueIngredients = 0;
					if (this.ProductIngredients != null) {
						var extras = this.ProductIngredients.Where(x => x.IngredientType == SectionProductIngredient.TypeEnum.Extra && x.Quantity > 0);
						if (extras != null) {
							extraValueIngredients = extras.Sum(n => (n.Ingredient.Price * n.Quantity)).Value;
						}
					}

					return (this.unitPrice == null ? (this.Product.Price != null ? this.Product.Price.Value : 0) : this.unitPrice.Value) + extraValueIngredients;
				} catch {
					return 0;
				}
			}
			set {
				this.unitPrice = value;
			}
		}

		/// <summary>
		/// For a menu line, adds the MenuValue of each line whose ParentId equals this Id,
		/// recursing down the tree; a menu at 10.00 with children at 0.00 and 2.00 gives 12.00.
		/// Needs the cart to be set when MenuId is present.
		/// </summary>
		public decimal MenuValue {
			get {
				if (this.MenuId == null) {
					return this.UnitPrice;
				}

				return this.UnitPrice + this.cart.Lines.Where(x => x.ParentId == this.Id).Sum(x => x.MenuValue);
			}
		}

		public decimal Total {
			get {
				// Offered units are not charged: UnitPrice 11.00, Quantity 3 and QuantityOffer 1
				// give 22.00.
				return this.UnitPrice * (this.Quantity - this.QuantityOffer);
			}
		}

		/// <summary>
		/// Writes the backing field of every descendant directly, so child lines raise no events or
		/// stock checks; then clamps this item's QuantityOffer, e.g. quantity 1 with an offer of 2
		/// leaves the offer at 1.
		/// </summary>
		private void UpdateQuantityMenu(int parentID) {
			try {
				if (this.cart == null) {
					return;
				}

				foreach (var child in this.cart.Lines.Where(x => x.ParentId == parentID)) {
					child.quantity = this.quantity;
					this.UpdateQuantityMenu(child.Id);
				}
				this.QuantityOffer = Math.Min(this.quantity, this.QuantityOffer);
			} catch {
			}
		}

		public decimal Quantity {
			get {
				return this.quantity;
			}
			set {
				// An equal value returns early, so setting the same quantity raises no events.
				if (this.quantity == value) {
					return;
				}

				var sharedPreviousStock = false;
				var sharedNewStock = false;
				if (this.Product != null &&
					this.cart != null) {
					// Stock is sampled before and after the change, so the product's stock event
					// fires only when availability flips.
					sharedPreviousStock = this.cart.HasStock(this.Product);
				}

				quantity = value;
				UpdateQuantityMenu(this.Id);

				if (this.Product != null &&
					this.cart != null) {
					sharedNewStock = this.cart.HasStock(this.Product);
				}

				if (sharedPreviousStock != sharedNewStock) {
					this.Product.OnStockChanged(new RestaurantApp.Model.StockChangedArgs(sharedNewStock));
				}
				this.OnCartItemChanged(EventArgs.Empty);
			}
		}

		public bool HasStock {
			get {
				if (this.Product == null) {
					return false;
				}

				// Throws if the cart is unset, e.g. after the parameterless constructor and before
				// Load.
				return this.cart.HasStock(this.Product);
			}
		}

		public SectionProductObject Product { get; set; }

		public string ProductName {
			get {
				// Builds names such as 'Burger (2XCheese,Bacon)': an ingredient with quantity
				// above 1 gets a count prefix, and the trailing comma is removed.
				string name = this.Product.productTranslation.Name;
				// Add Ingredients
				if (this.ProductIngredients != null) {
					// Has Extra Ingredients
					var chosenIngredientCount = (from x in this.ProductIngredients where x.quantity > 0 select x).Count();
					if (chosenIngredientCount > 0) {
						name += " (";
						foreach (SectionProductIngredient ingr in this.ProductIngredients) {
							if (ingr.quantity != 0) {
								if (ingr.quantity > 1) {
									name += ingr.quantity + "X";
								}
								name += ingr.Ingredient.productTranslation.Name + ",";
							}
						}
						if (name.EndsWith(",")) {
							name = name.Remove(name.Length - 1);
						}
						name += ")";
					}

				}
				return name;
			}
		}

		public int Id { get; set; }

		public int? ParentId { get; set; }

		private Guid cartId;

		public Guid CartId {
			get { return cartId; }
			set { cartId = value; }
		}

		private long productId;

		public long ProductId {
			// The getter reads from Product while the setter stores only the id; Load uses that
			// stored id to find the Product again.
			get { return this.Product.product.ProductID; }
			set { this.productId = value; }
		}

		/// <summary>
		/// Reads and writes the raw quantity, bypassing the Quantity setter's menu propagation,
		/// stock checks and events.
		/// </summary>
		public decimal QuantityData {
			get {
				return quantity;
			}
			set {
				quantity = value;
			}
		}

		/// <summary>
		/// Raises the event with a null sender and saves only when someone is subscribed; handler
		/// exceptions are swallowed.
		/// </summary>
		internal void OnCartItemChanged(EventArgs eventArgs) {
			try {
				if (CartItemChanged != null) {
					CartItemChanged(null, eventArgs);
					Save();
				}
			} catch {
			}
		}

		private void Save() {

		}

		public string Observations { get; set; }

		public string TagID { get; set; }

		public string FullTagID { get; set; }

		internal void Remove() {

		}

		/// <summary>
		/// Reattaches the cart and resolves Product by the stored productId; with no match Product
		/// becomes null.
		/// </summary>
		internal void Load(Cart cart) {
			try {
				this.cart = cart;
				var products = cart.manager.GetProducts(cart.Store, true, false);
				this.Product = products.Where(x => x.product.ProductID == productId).FirstOrDefault();
			} catch {
			}
		}

	}
}
