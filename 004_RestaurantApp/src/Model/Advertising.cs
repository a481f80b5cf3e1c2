/*
 * Data contract for an advertising item of some type and language, optionally tied to a shopping,
 * company, brand or store, with a loader for the whole list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;


namespace RestaurantApp.Model
{
    [DataContract]
    public class Advertising : GenericObject
    {
        [DataMember]
        public Int32 Id { get; set; }

        [DataMember]
        public Int32 EntityID { get; set; }

        [DataMember]
        public Int32 LanguageId { get; set; }

        [DataMember]
        public Int32 AdvertisingTypeId { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public long? ShoppingId { get; set; }

        [DataMember]
        public long? CompanyId { get; set; }

        [DataMember]
        public long? BrandId { get; set; }

        [DataMember]
        public long? StoreId { get; set; }

        /// <summary>
        /// Fetches every item from the query endpoint through the manager's HTTP helper. Any
        /// exception is swallowed and an empty list is returned, so a failure looks the same as
        /// having no advertising.
        /// </summary>
        public static async Task<List<Advertising>> GetAll(Manager manager)
        {
            string path = "api/query/GetAdvertising";
            try
            {
                return await manager.http.GetRestResponseAsync<List<Advertising>>(path);
            }
            catch (Exception ex)
            {
                return new List<Advertising>();
            }
        }
    }

}
