/*
 * Reply to placing an order: a validation result, a callback, the transaction and payment ids with
 * a short form, tokens and an optional process id.
 */
using static RestaurantApp.Cart;


namespace RestaurantApp
{
    public class OrderResponse
    {
        public ValidationResult Result { get; set; }
        public string Callback { get; set; }
        public long TransactionID { get; set; }
        public string ExternalAccumulator { get; set; }
        public string ShortTransactionID { get; set; }
        public long TransactionPaymentID { get; set; }
        public string Token { get; set; }
        public string LoyaltyToken { get; set; }
        public long? WinRestProcessID { get; set; }
    }
}
