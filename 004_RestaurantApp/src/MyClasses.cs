/*
 * Two shapes of the app's base data: BaseDataResult holds stores and suggested products in result
 * wrappers, while BaseData holds the same categories as plain lists, alongside shoppings and
 * languages.
 */
using RestaurantApp.Model;
using System.Collections.Generic;

namespace RestaurantApp
{
    public class BaseDataResult
    {
        public StoreResult NewStores { get; set; }

        public List<ShoppingObject> Shoppings { get; set; }

        public StoreResult StoresWithShadow { get; set; }

        public ProductsResult SuggestedProducts { get; set; }

        public List<Language> Languages { get; set; }
    }

    public class BaseData
    {
        public List<StoreObject> NewStores { get; set; }

        public List<ShoppingObject> Shoppings { get; set; }

        public List<StoreObject> StoresWithShadow { get; set; }

        public List<SectionProductObject> SuggestedProducts { get; set; }

        public List<Language> Languages { get; set; }
    }
}
