/*
 * Result of SearchStoresAndProducts; both lists are null when the search fails.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class StoresAndProducts
    {
        public List<SectionProductObject> Products { get; set; }
        public List<StoreObject> Stores { get; set; }
    }
}
