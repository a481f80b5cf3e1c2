/*
 * Per-store provider entry; Convert attaches these by StoreID as DeliveryCosts, and Cost may be
 * null.
 */
namespace RestaurantApp.Model
{
    public class StoreDeliveryProvider
    {
        public long StoreID { get; set; }
        public int DeliveryProviderID { get; set; }
        public string DeliveryProviderExternalID { get; set; }
        public decimal? Cost { get; set; }
        public string ZipCode { get; set; }
    }
}
