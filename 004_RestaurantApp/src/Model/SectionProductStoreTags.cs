/*
 * Fetches a store's product tags from a REST query on the manager's HTTP client and deserializes
 * the response into a list.
 */
using System;
using System.Collections.Generic;


namespace RestaurantApp.Model
{
    public class SectionProductStoreTags : GenericObject
    {
        // Attributes
        public long ProductID { get; set; }
        public long StoreID { get; set; }
        public string Tag { get; set; }
        public string FullTag { get; set; }


        //SectionProductStoreTag
        public static List<SectionProductStoreTags> GetSectionProductStoreTags(Manager manager,StoreObject store)
        {
            // Any exception, from the request or the deserialization, is swallowed and yields an
            // empty list, so a failed call looks the same as a store with no tags.
            try
            {
                string url = string.Format("api/query/GetProductStoreTags?storeID={0}", store.store.StoreID);
                return Utils.Deserialize<List<SectionProductStoreTags>>(manager.http.getRestResponse(url));
            }
            catch (Exception)
            {
                return new List<SectionProductStoreTags>();
            }
        }

    }
}
