namespace RestaurantApp
{
    using System;
    
    /// <summary>
    /// Represents the reason that the cart has changed, indicating what product item has been affected.
    /// </summary>
    public class CartChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Clean marks the whole cart being emptied, so no product is attached.
        /// </summary>
        public enum ChangeTypes { Added, Modified, Removed, Clean };

        public ChangeTypes ChangeType { get; private set; }

        public Model.SectionProductObject ProductChanged { get; private set; }

        public CartItem CartItemChanged { get; private set; }

        /// <summary>
        /// Instantiates the cart changed event reason with the specified change type and product.
        /// </summary>
        /// <param name="changeType">Cart Item change type referring to this product</param>
        /// <param name="product">Product associated with the cart change.</param>
        public CartChangedEventArgs(ChangeTypes changeType, Model.SectionProductObject product)
        {
            this.ChangeType = changeType;
            this.ProductChanged = product;
        }

        /// <summary>
        /// Instantiates the cart change event reason with the specified cart item and product.
        /// </summary>
        /// <param name="changeType"></param>
        /// <param name="cartItem"></param>
        public CartChangedEventArgs(ChangeTypes changeType, CartItem cartItem)
            : this(changeType, cartItem.Product)
        {
            this.CartItemChanged = cartItem;
        }

        /// <summary>
        /// Instantiates the cart change event reason with the specified change type and no product.
        /// </summary>
        /// <param name="changeType"></param>
        public CartChangedEventArgs(ChangeTypes changeType)
        {
            this.ChangeType = changeType;
        }

    }
}
