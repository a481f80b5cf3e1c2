/*
 * Looks up menu definitions for a store in the cached Menus data and builds the product choices
 * shown at each level of a menu product. get and getById find a menu header, but return null when
 * the menu has no SectionProductMenuProduct rows. GetProductsByMenu joins the store's filtered
 * products with one level's menu rows, hides stock-gated items, and sets a menu price on each
 * chosen copy. When a level yields nothing, it moves on to the next level recursively. GetMenu
 * walks the distinct levels in ascending order and collects one MenuLevel per level.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace RestaurantApp.Model
{
    public class SectionProductMenu : GenericObject
    {
        public long ProductMenuID { get; set; } // PK
        public long ProductID { get; set; }  
        public string Name { get; set; }
        public string ExternalId { get; set; }
        /// <summary>
        /// Passed unchanged to MenuLevel.MenuSize by GetMenu.
        /// </summary>
        public int? SplitMenuBy { get; set; }

        /// <summary>
        /// Returns the first menu whose ProductID matches, or null when none matches or the menu
        /// has no product rows at any level.
        /// </summary>
        public static SectionProductMenu get(Manager manager, long productID, long storeId)
        {
            var res = Menus.Get(manager, storeId).SectionProductMenu.Where(x => x.ProductID == productID).FirstOrDefault();

            if (res == null)
            {
                return null;
            }
            else
            {
                var qtdProdInBD = SectionProductMenuProduct.getByProductMenuID(manager, res.ProductMenuID, storeId)?.Count;
                // qtdProdInBD is an int?, and a null count compares false, so only an actual count
                // of zero leads to null.
                if (qtdProdInBD <= 0)
                {
                    return null;
                }
            }

            return res;
        }

        /// <summary>
        /// Counts the menu's rows before checking res, so a menu with zero rows gives null even
        /// when its header exists.
        /// </summary>
        public static SectionProductMenu getById(Manager manager, long menuID, long storeId)
        {
            var res = Menus.Get(manager, storeId).SectionProductMenu.Where(x => x.ProductMenuID == menuID).FirstOrDefault();

            var qtdProdInBD = SectionProductMenuProduct.getByProductMenuID(manager, menuID, storeId)?.Count;
            if (qtdProdInBD <= 0)
            {
                return null;
            }

            return res;

        }

        /// <summary>
        /// level is passed by ref because an empty level makes the method advance it, so the caller
        /// reads back the level actually used; the out values describe that same level.
        /// </summary>
        public static List<SectionProductObject> GetProductsByMenu(Manager manager, long storeID, Cart cart, long menuId, ref int level, out string levelDescription, out int minProducts , out int maxProducts)
        {

            List<SectionProductObject> prodReturn = new List<SectionProductObject>();

            var menuProds = SectionProductMenuProduct.getByProductMenuID(manager, menuId, storeID, level);
            var prodMenu = getById(manager, menuId, storeID);

            var storeProducts = manager._PRODUCTS_[storeID];
            // Applies the store's exclusion filter for the menu-products template; with a null
            // cart the delivery type passed is null.
            storeProducts = manager.GetFiterExclusionsProducts(storeID, storeProducts, (int?)cart?.DeliveryType, false, (int)Manager.ProductTemplateFilter.ProductsMenu);


            // The join keeps only store products listed at this level. LINQ OrderBy is stable, so
            // the second sort decides the order and ties keep product Position order: menu
            // positions 1,1,2 with product positions 5,3,1 come out as 3,5,1.
            foreach (var item in storeProducts.Join(menuProds, prod => prod.product.ProductID, details => details.ProductID, (prod, details) => new { prod = prod, details = details }).ToList().OrderBy(x => x.prod.product.Position).OrderBy(x => x.details.Position).ToList())
            {

                List<SectionProductFamilyObject> listPfamily = manager._PRODUCT_ALL_FAMILY_[storeID].Where(a => a.productFamily.ProductFamilyID == item.prod.product.ProductFamilyID).ToList();

                if (listPfamily != null && listPfamily.Count() > 0 && listPfamily.First().productFamily.ProdutionTableValidation != null)
                {
                    // A null cart makes HasStock's result null, which is not true, so the product
                    // is skipped.
                    if (!listPfamily.First().productFamily.ProdutionTableValidation.HasValue || cart?.HasStock(item.prod) != true)
                        continue;           /* Solution to Family without stock hide the family Products*/
                }

                if (listPfamily != null)
                {
                    if (listPfamily.Any(x => x.productFamily.ProdutionTableValidation.HasValue))
                    {
                        // A null Stock counts as 0 here, so such products are hidden too.
                        if (item.prod.productStore.Stock.GetValueOrDefault() <= 0)
                            continue;           /* Hide products of a validated family that have no stock */
                    }
                }



                SectionProductObject choice = item.prod.Clone();
                // With an ExternalId the menu row's ExtraCost is used, otherwise the product
                // price: ExtraCost 0.50 and Price 3.00 give 0.50 or 3.00.
                choice.MenuCost = (prodMenu.ExternalId != null ? item.details.ExtraCost : item.prod.Price);
                prodReturn.Add(choice);

            }


            var menuLevel = SectionProductMenuLevel.get(manager, storeID, menuId, level);
            levelDescription = menuLevel != null ? menuLevel.Name : "";
            // Both bounds are at least 1, so a stored MinProducts of 0 becomes 1, and a level with
            // no settings gets 1 and 1.
            maxProducts = menuLevel != null ? Math.Max(menuLevel.MaxProducts, 1) : 1;
            minProducts = menuLevel != null ? Math.Max(menuLevel.MinProducts, 1) : 1;

            //uppon entering a manu level that does not have any products, check recursivly for the next level
            if (prodReturn == null || prodReturn.Count == 0)
            {
                //If the menu has no prods check the next level
                var allMenuProducts = SectionProductMenuProduct.getByProductMenuID(manager, prodMenu.ProductMenuID, storeID);
                // Recurses only while a higher level exists, one step at a time. With rows at
                // levels 1 and 3, an empty level 2 moves on to 3.
                if (allMenuProducts != null && allMenuProducts.Count > 0 && allMenuProducts.Max(x => x.Level) > level)
                {
                    //Increment the menu level
                    level += 1;
                    // The deeper call overwrites the out values, so they match the returned
                    // products.
                    return SectionProductMenu.GetProductsByMenu(manager, storeID, cart, menuId, ref level, out levelDescription, out minProducts, out maxProducts);
                }
            }

            return prodReturn;
        }


        /// <summary>
        /// Returns null when the product has no menu or the menu has no rows; otherwise one
        /// MenuLevel per distinct level. Because GetProductsByMenu can skip ahead, an entry's Level
        /// can differ from the level asked for, and two entries can share a Level.
        /// </summary>
        public static List<MenuLevel> GetMenu(Manager manager, long storeID, long productID)
        {
            List<MenuLevel> menus = new List<MenuLevel>();

            var levelDescription = "";

            var productMenu = SectionProductMenu.get(manager, productID, storeID);
            if (productMenu == null) return null;

            var productMenuProducts = SectionProductMenuProduct.getByProductMenuID(manager, productMenu.ProductMenuID, storeID);
            if (productMenuProducts == null || productMenuProducts.Count == 0) return null;

            foreach (var level in productMenuProducts.GroupBy(menuP => menuP.Level).OrderBy(gLevel => gLevel.Key).Select(gLevel => gLevel.Key).ToList())
            {
                var currentLevel = level;
                var prods = GetProductsByMenu(manager, storeID, manager.CurrentCart, productMenu.ProductMenuID, ref currentLevel, out levelDescription, out int minProducts, out int maxProducts);
                // Without a level name, the requested level number is shown, such as "2".
                menus.Add(new MenuLevel { Name = levelDescription == "" ? level.ToString() : levelDescription, Level = currentLevel, Products = prods, MenuSize = productMenu.SplitMenuBy});
            }

         
            return menus;
        }
    }
}
