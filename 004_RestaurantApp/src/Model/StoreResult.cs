/*
 * Server reply for store queries: the store rows, plus side lists that StoreOB.Convert distributes
 * to each store by matching StoreID.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class StoreResult
    {
        public List<StoreOB> Stores { get; set; }
        public List<CharacteristicOption> Characteristic { get; set; }
        public List<StoreDeliveryProvider> DeliveryCosts { get; set; }
        public List<StoreBusinessHour> BusinessHour { get; set; }
        public List<CharacteristicsFreeText> CharacteristicStoreFreeText { get; set; }
    }

    /// <summary>
    /// Combined search reply. SearchStoresAndProducts uses only Stores.Stores and
    /// Stores.Characteristic from its store part.
    /// </summary>
    public class StoresAndProductsResult
    {
        public StoreResult Stores { get; set; }
        public ProductsResult Products { get; set; }
    }
}
