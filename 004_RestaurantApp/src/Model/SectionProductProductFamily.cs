/*
 * Links a product to a product family by their two ids.
 */
namespace RestaurantApp.Model
{
    public class SectionProductProductFamily
    {

        public long ProductID { get; set; } // PK
        public long ProductFamilyID { get; set; }  // PK
    }

}
