/*
 * Holds per-level menu settings (a display name and minimum and maximum product counts) and finds
 * the entry for a given menu and level in the store's cached Menus data.
 */
using System.Linq;


namespace RestaurantApp.Model
{
    public class SectionProductMenuLevel : GenericObject
    {
        public long ProductMenuID { get; set; }
        public int LanguageId { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public int MaxProducts { get; set; }
        public int MinProducts { get; set; }


        //ProductMenuLevel
        public static SectionProductMenuLevel get(Manager manager, long storeID, long productMenuID, int currentLevelMenu)
        {
            // Returns the first match, or null when the level has no entry, which
            // GetProductsByMenu turns into an empty name and bounds of 1.
            return Menus.Get(manager, storeID).SectionProductMenuLevel.Where(x => x.ProductMenuID == productMenuID && x.Level == currentLevelMenu).FirstOrDefault();
        }
    }
}
