/*
 * Holds rows that link a menu to the products offered at each level, each with an extra cost and a
 * display position. Queries read the store's cached Menus data by menu, by menu and level, or by
 * product and level.
 */
using System.Collections.Generic;
using System.Linq;


namespace RestaurantApp.Model
{
    public class SectionProductMenuProduct : GenericObject
    {
        public long? ID { get; set; }
        public long ProductMenuID { get; set; }
        public long ProductID { get; set; }
        public int Level { get; set; }
        public decimal ExtraCost { get; set; }
        public int Position { get; set; }
        /// <summary>
        /// Results are sorted by Position. level is nullable but Level is not, so a null level
        /// matches no rows and returns an empty list.
        /// </summary>
        public static List<SectionProductMenuProduct> getByProductMenuID(Manager manager, long productMenuID, long storeId, int? level)
        {

            var res = Menus.Get(manager, storeId).SectionProductMenuProduct.Where(x => x.ProductMenuID == productMenuID && x.Level == level);
            var prodReturn = res.ToList();

            return prodReturn.OrderBy(x => x.Position).ToList();
        }

        /// <summary>
        /// Returns every level's rows in cached order, unsorted; callers use its Count and maximum
        /// Level.
        /// </summary>
        public static List<SectionProductMenuProduct> getByProductMenuID(Manager manager, long productMenuID, long storeId)
        {
           return Menus.Get(manager, storeId).SectionProductMenuProduct.Where(x => x.ProductMenuID == productMenuID).ToList();
        }

        public static List<SectionProductMenuProduct> getByProductID(Manager manager, long productID, int? level, long storeId)
        {
            // As with the menu query, a null level matches nothing.
            return Menus.Get(manager, storeId).SectionProductMenuProduct.Where(x => x.ProductID == productID && x.Level == level).ToList();
        }
    }
}
