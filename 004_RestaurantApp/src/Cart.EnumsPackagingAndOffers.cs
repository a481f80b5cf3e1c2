/*
 * Defines the cart's enums and keeps two kinds of derived lines on the cart up to date. For
 * take-away carts, CheckProductPackaging adds packaging lines for products that have packagings,
 * scaled by each line's quantity and linked back to it. CleanProductPackaging,
 * HaveProductsWithPackaging and NeedsProductsPackaging remove these lines or test for them.
 * RecalculateOffers clears every line's offer quantity, fetches free-quantity suggestions for the
 * current lines, and spreads each product's free total over that product's lines. MissingOffers
 * compares grouped suggestion quantities with the offers already on the lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp.Model;
using RestaurantApp;
using static RestaurantApp.Model.SectionProductSuggestion;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        #region Enums

        public enum DiscountTypeEnum : int
        {
            Percentage = 1,
            Value = 2
        }

        public enum DeliveryTypeEnum : int
        {
            /// <summary>
            /// Zero is the enum's default value, so a cart whose delivery type was never set reads
            /// as Undefined.
            /// </summary>
            Undefined = 0,
            TableReservation = 1,
            TakeAway = 2,
            Delivery = 3,
            DeliverHere = 4,
            Restaurant = 5
        }

        /// <summary>
        /// The numbers do not follow the order of the payment flow: PaymentBegins is 7, after
        /// PaymentOK and PaymentNotOK.
        /// </summary>
        public enum StatusCartEnum : int
        {
            InProgress = 1,
            ValidationOk = 2,
            ValidationNotOk = 3,
            WaitingForPayment = 4,
            PaymentOK = 5,
            PaymentNotOK = 6,
            PaymentBegins = 7,
        }

        public enum CartTypeEnum : int
        {
            Products = 0,
            Resources = 1,
            Delivery = 2,
        }

        public enum PaymentResult : int
        {
            wait = 0,
            success = 1,
            rejected = 2,
        }

        #endregion

        /// <summary>
        /// Does nothing unless the cart is TakeAway. With Clear set, existing packaging lines are
        /// removed first, so they are rebuilt from the current quantities. OnCartChanged fires only
        /// if lines were removed or added.
        /// </summary>
        public void CheckProductPackaging(bool Clear = false)
        {
            bool persist = false;

            if (DeliveryType != DeliveryTypeEnum.TakeAway)
                return;

            if (Clear)
            {
                CleanProductPackaging();

                persist = true;
            }

            if (Lines?.Any() == true && PackagingTax)
            {
                // The same product list serves both the line's product and its packaging products,
                // so each lookup is done once per call.
                IEnumerable<SectionProductObject> products = manager.GetProducts(Store, true);
                int quantity = 0;

                // Iterates a copy of Lines, so packaging lines that Add may append are not visited
                // in this pass.
                foreach (CartItem item in Lines.ToList())
                {

                    SectionProductObject product = products.FirstOrDefault (query => query.product.ProductID == item.ProductId) ;

                    if (product?.ProductPackagings?.Any() == true)
                    {
                        IEnumerable<CartItem> items = Lines.Where (x => x.LinkedLineId == item.Id && x.PackagingTax == true);

                        // Packaging is added only when no packaging line is yet linked to this
                        // one, so calling this again does not duplicate packaging lines.
                        if (items?.Any() != true)
                        {
                            foreach (var packaging in product.ProductPackagings)
                            {
                                var packagingProduct = products.FirstOrDefault (query => query.product.ProductID == packaging.PackagingProductID);

                                // The packaging quantity is per unit and the line quantity is
                                // truncated to int. Two boxes per unit on a line of 3.7 give 2 * 3
                                // = 6.
                                quantity = packaging.Quantity * (int)item.Quantity;

                                List<SectionProductObject> productsAllow;
                                string levelDescription;
                                CartItem packagingLine = Add(packagingProduct, quantity, out productsAllow, out levelDescription);

                                // Marking the new line and linking it to its source line is what
                                // lets the check above skip this line on later calls, and lets
                                // CleanProductPackaging find it.
                                packagingLine.PackagingTax = true;
                                packagingLine.LinkedLineId = item.Id;

                                persist = true;
                            }
                        }
                    }
                }
            }

            if (persist == true)
            {
                OnCartChanged(null);
            }
        }

        /// <summary>
        /// Collects the packaging lines into a list before removing them, so Lines is not changed
        /// while it is being enumerated.
        /// </summary>
        public void CleanProductPackaging()
        {
            foreach (CartItem item in Lines.Where (query => query.PackagingTax == true).ToList())
                Remove (item, true, false);
        }

        /// <summary>
        /// True as soon as one line of a TakeAway cart matches a product with at least one
        /// packaging. It looks only at the product catalogue, not at packaging lines already in the
        /// cart.
        /// </summary>
        public bool HaveProductsWithPackaging ()
        {
            if (DeliveryType != DeliveryTypeEnum.TakeAway)
                return false;

            if (Lines?.Any() == true)
            {
                IEnumerable<SectionProductObject> products = manager.GetProducts(Store, true);

                foreach (CartItem item in Lines)
                {
                    List<SectionProductPackaging> packagings = products.FirstOrDefault (query => query.product.ProductID == item.ProductId).ProductPackagings;

                    if (packagings?.Any() == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false as soon as any line has a linked packaging line, even if other lines have
        /// none. It returns true only when packaging is possible and no packaging line is linked to
        /// any line.
        /// </summary>
        public bool NeedsProductsPackaging ()
        {
            if (HaveProductsWithPackaging())
            {
                foreach (CartItem item in Lines.ToList())
                {
                    IEnumerable<CartItem> items = Lines.Where (x => x.LinkedLineId == item.Id && x.PackagingTax == true);

                    if (items?.Any() == true)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public void RecalculateOffers()
        {
            List<SectionProductObject> suggestions = null;

            if (Lines?.Any() == true)
            {
                // The current quantities and offers are sent with each line, so that the
                // suggestion lookup can work out the free quantities for this cart.
                List<SectionProductSuggestionUsed> usedProducts = Lines.Select
                    (prod => new SectionProductSuggestionUsed
                    {
                        ProductID = prod.ProductId,
                        LineQuantity= (int)prod.Quantity,
                        OfferQuantity = (int)prod.QuantityOffer
                    })
                    .ToList();

                suggestions = SectionProductSuggestion.GetSugestionsFreeQuantity(
                    manager, usedProducts, StoreId);
            }

            // Zero all lines (se existir alguma linha com offer)
            // Se nao existir, nao faz nada; evita massive-updates desnecessarios na DB
            if (Lines?.Any(q => q.QuantityOffer > 0) == true)
            {
                // Because offers are cleared before the suggestion check below, a cart with no
                // suggestions ends with no offers at all.
                foreach (CartItem item in Lines.Where (q => q.QuantityOffer > 0))
                {
                    item.QuantityOffer = 0;
                }
            }

            // se nao existem produtos em estado de oferta, retorna de imediato
            if (suggestions?.Any() != true) return;

            // Several suggestions can grant the same product, so their free quantities are summed
            // per ProductID before being placed on lines.
            var products = from q in suggestions
                           group q by q.product.ProductID into g
                           select new
                           {
                               ProductID = g.Key,
                               Qty = g.Sum( x => x.SuggestionOfferQuantity)
                           };

            decimal total;
            List<CartItem> cartItems;

            foreach (var item in products)
            {
                total = item.Qty;

                cartItems = Lines.Where(q => q.ProductId == item.ProductID).ToList();
                if (cartItems?.Any() == true)
                {
                    // The offers were zeroed above, so this sum is zero here and lines are filled
                    // whenever the product's total is positive.
                    var sumQuantityOffers = cartItems.Sum(x => (int)x.QuantityOffer);
                    if (total > sumQuantityOffers)
                    {
                        cartItems = Lines.Where(q => q.ProductId == item.ProductID && (q.Quantity - q.QuantityOffer > 0)).ToList();
                        foreach (CartItem line in cartItems)
                        {
                            if (total <= 0) break;

                            // Each line takes at most its own quantity that is not yet on offer.
                            // With a total of 3 and two lines of quantity 2, the first line gets 2
                            // and the second gets 1.
                            decimal off = Math.Min(line.Quantity - line.QuantityOffer, total);
                            line.QuantityOffer += off;
                            total -= off;
                        }
                    }
                }
            }
        }

        public bool MissingOffers()
        {
            List<SectionProductSuggestion> suggestions = null;

            // se nao existem produtos em estado de oferta, retorna de imediato
            if (suggestions?.Any() != true) return false;

            // Groups by ProductSuggestionID and later matches that key against line ProductId. A
            // null FreeQuantity adds nothing to the sum.
            var products = from q in suggestions
                           group q by q.ProductSuggestionID into g
                           select new
                           {
                               ProductSuggestionID = g.Key,
                               Qty = g.Sum( x => x.FreeQuantity)
                           };

            decimal total;
            List<CartItem> cartItems;
            int missingCount = 0;

            // A group counts as missing when no line has that ProductId, or when its lines hold
            // less offer quantity than the grouped free total.
            foreach (var item in products)
            {
                total = item.Qty.GetValueOrDefault();

                cartItems = Lines.Where (q => q.ProductId == item.ProductSuggestionID).ToList();
                if (cartItems?.Any() == true)
                {
                    var sumQuantityOffers = cartItems.Sum(x => (int)x.QuantityOffer);
                    if (total > sumQuantityOffers)
                    {
                        missingCount++;
                    }
                }
                else
                {
                    missingCount++;
                }
            }

            return missingCount > 0;
        }
    }
}
