/*
 * Models a booked resource in a cart, priced per day, with optional extras and a percentage
 * discount. Matrix and period objects are held when present, while their ids are also kept
 * separately so that a restored line lacking them can be rebound by Load. Setting Discount pushes
 * it down to the current extras. CartResourceExtra pairs a resource extra with a quantity and
 * exposes its discounted unit price.
 */
namespace RestaurantApp {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using RestaurantApp.Model;
	using Newtonsoft.Json.Linq;

	public class CartResourceItem : GenericObject {
		public Guid Id { get; private set; }

		public Guid CartID { get; set; }

		public RestaurantApp.Model.ResourceMatrix resourceMatrix { get; private set; }

		private long resourceMatrixID;

		public long ResourceMatrixID {
			// Prefers the id of the loaded matrix and falls back to the stored one.
			get { return this.resourceMatrix?.ResourceMatrixID ?? this.resourceMatrixID; }
			set { this.resourceMatrixID = value; }
		}

		public RestaurantApp.Model.ResourcePeriod ResourcePeriod { get; private set; }

		private long resourcePeriodID;

		public long ResourcePeriodID {
			get { return this.ResourcePeriod?.ResourcePeriodID ?? this.resourcePeriodID; }
			set { this.resourcePeriodID = value; }
		}

		private Cart cart;

		public decimal? UnitPrice { get; set; }

		private decimal discount;
		public decimal Discount {
			get {
				return discount;
			}

			// Extras added later keep their own discount; only those present when this is set are
			// updated.
			set {
				discount = value;
				if (Extras != null && Extras.Count > 0) {
					foreach (var extra in this.Extras) {
						extra.Discount = this.discount;
					}
				}
			}
		}

		public decimal Total {
			get {
				decimal extrasTotal = 0;
				if (Extras != null && Extras.Count > 0) {
					// Uses the undiscounted resource price, with a null price counted as 0.
					extrasTotal = Extras.Select(x => x.Resource.Price.GetValueOrDefault() * x.Quantity).Sum();
				}

				decimal total = 0;
				if (this.UnitPrice == null) {
					total = extrasTotal;
				} else {
					// Days are whole days plus one: 1.96 days truncates to 1, giving 2; with
					// UnitPrice 50 and extras of 10 that is 120, and a discount of 10 gives 108.
					// Without a UnitPrice the extras are charged once.
					var duration = (EndingTime.Subtract(StartingTime));
					total = ((int)duration.TotalDays + 1) * extrasTotal + ((int)duration.TotalDays + 1) * this.UnitPrice.Value;
				}
				return total - ((total * this.Discount) / 100);
			}
		}

		public DateTime StartingTime { get; set; }

		public DateTime EndingTime { get; set; }

		public List<CartResourceExtra> Extras { get; set; }
		public CartResourceItem() {
			this.Extras = new List<CartResourceExtra>();
		}

		public CartResourceItem(Cart cart,
			RestaurantApp.Model.ResourceMatrix resourceMatrix,
			RestaurantApp.Model.ResourcePeriod resourcePeriod,
			DateTime startingTime, DateTime endingTime, decimal? unitprice) {
			this.Extras = new List<CartResourceExtra>();
			this.Id = Guid.NewGuid();
			this.cart = cart;
			this.resourceMatrix = resourceMatrix;
			this.ResourcePeriod = resourcePeriod;
			this.StartingTime = startingTime;
			this.EndingTime = endingTime;
			this.UnitPrice = unitprice;
		}

		/// <summary>
		/// Rebinds a deserialized resource line to its cart: the resource and period come from the
		/// cart's line of the same ids, or are rebuilt from the stored ids.
		/// </summary>
		public void Load(Cart cart) {
			this.cart = cart;
			this.CartID = cart.ID;
			// Reuses the matrix and period objects of another line with the same stored ids so
			// both share instances; otherwise placeholders are built, with the period priced from
			// UnitPrice.
			var same = cart.Resources.FirstOrDefault(x => x != this && x.resourceMatrix?.ResourceMatrixID == this.resourceMatrixID && x.ResourcePeriod?.ResourcePeriodID == this.resourcePeriodID);
			this.resourceMatrix = same?.resourceMatrix ?? new RestaurantApp.Model.ResourceMatrix { ResourceMatrixID = this.resourceMatrixID, Zone = new RestaurantApp.Model.ResourceZone() };
			this.ResourcePeriod = same?.ResourcePeriod ?? new RestaurantApp.Model.ResourcePeriod { ResourcePeriodID = this.resourcePeriodID, Price = this.UnitPrice };
		}

		public void AddExtra(CartResourceExtra extra) {
			this.Extras.Add(extra);
		}
	}

	/// <summary>
	/// Price applies the discount per unit; CartResourceItem.Total does not use it and discounts
	/// the combined total instead.
	/// </summary>
	public class CartResourceExtra {
		public RestaurantApp.Model.ResourceExtra Resource { get; set; }
		public int Quantity { get; set; }
		public decimal Discount { get; set; }
		public decimal Price {
			get {
				if (this.Resource.Price == null) {
					return 0;
				}

				// The resource price less the discount percentage; a missing price gives 0.
				return this.Resource.Price.Value * (100 - this.Discount) / 100;
			}
		}
	}

}
