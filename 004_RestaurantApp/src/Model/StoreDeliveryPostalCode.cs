/*
 * Pairs a store with one delivery postal code, kept as text.
 */
namespace RestaurantApp.Model
{
    public class StoreDeliveryPostalCode : GenericObject
    {
        public long Id { get; set; }
        public long StoreID { get; set; }
        public string Code { get; set; }
    }
}
