/*
 * Row linking a store to one characteristic option, with an optional ID.
 */
namespace RestaurantApp.Model
{
    public class StoreCharacteristic : GenericObject
    {
        public long? ID { get; set; }
        public int StoreId { get; set; }
        public int CharacteristicOptionId { get; set; }
    }
}
