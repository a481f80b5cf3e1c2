/*
 * Holds one nutritional entry of a product: a numeric Value with a name and a unit type (grams,
 * milligrams or kilocalories).
 */
namespace RestaurantApp.Model
{
    public class SectionProductNutritionalValue
    {

        public long ItemID { get; set; } //PK
        public long ProductID { get; set; }
        public decimal Value { get; set; }
        public string Name { get; set; }
        public ItemValueTypesEnum ItemValueType { get; set; }

        public enum ItemValueTypesEnum
        {
            /// <summary>
            /// As the zero value, NotDefined is what an unset ItemValueType reads as.
            /// </summary>
            NotDefined = 0,
            WeightInGrams = 1,
            WeightInMilligrams = 2,
            EnergyInKilocalories = 3,
        };
    }

}
