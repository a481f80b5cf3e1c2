/*
 * Holds a PayPal token with its store and email as public fields.
 */
namespace RestaurantApp
{
    public class PayPalToken
    {
        public long StoreID;
        public string Email;
        public string Token;
    }
}
