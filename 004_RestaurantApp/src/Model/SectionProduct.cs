using System;
using System.Collections.Generic;
using System.Globalization;

namespace RestaurantApp.Model
{
    /// <summary>
    /// The product record shared by every store that sells it.
    /// </summary>
    public class SectionProduct
    {
        public long ProductID { get; set; }
        public long? ProductExternalID { get; set; }
        public long? ProductParentId { get; set; }
        public long? ProductBase { get; set; }
        public long ProductFamilyID { get; set; }
        public string ProductType { get; set; }
        public string BarCode { get; set; }
        public int Position { get; set; }
        public decimal? Price { get; set; }
        public bool? Available { get; set; }
        public decimal? MaxQuantityPerRequest { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? ProductionTime { get; set; }
        public int? ProductionTimeType { get; set; }
        public bool IsDailyProduct { get; set; }
        /// <summary>
        /// Time of day, "HH:mm" or "HH:mm:ss".
        /// </summary>
        public string DailyStartTime { get; set; }
        public string DailyEndTime { get; set; }

        /// <summary>
        /// DailyStartTime as a time of day; zero when it is missing or not a time.
        /// </summary>
        public TimeSpan GetDailyStartTime()
        {
            return ParseTime(DailyStartTime);
        }

        public TimeSpan GetDailyEndTime()
        {
            return ParseTime(DailyEndTime);
        }

        private static TimeSpan ParseTime(string value)
        {
            TimeSpan time;
            if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out time))
                return time;
            return default(TimeSpan);
        }
    }

    public class SectionProductTranslation
    {
        public long ProductID { get; set; }
        public string Name { get; set; }
    }

    public class SectionProductImage
    {
        public long ProductID { get; set; }
        public string ProductImagePath { get; set; }
    }

    public class SectionProductAllergenProduct
    {
        public long ProductID { get; set; }
    }

    public class SectionProductSupplier
    {
        public long ProductID { get; set; }
    }

    /// <summary>
    /// A day on which a daily product is served.
    /// </summary>
    public class SectionProductDailyForNextDays
    {
        public long ProductID { get; set; }
        public DateTime DateTimeStart { get; set; }
    }

    /// <summary>
    /// The daily window in which a product is sold.
    /// </summary>
    public class SectionProductDailyTypeProducts
    {
        public long ProductID { get; set; }
        public string StartTime { get; set; }
        public TimeSpan TimeDailyStart { get; set; }
        public TimeSpan TimeDailyEnd { get; set; }
    }

    public class SectionProductFamily
    {
        public long ProductFamilyID { get; set; }
        public long? ProductFamilyParentID { get; set; }
        public int Position { get; set; }
        public string Image { get; set; }
        public string ImageTransform { get; set; }
        public bool ProductsHasImages { get; set; }
        /// <summary>
        /// Set on families whose stock comes from a production table.
        /// </summary>
        public int? ProdutionTableValidation { get; set; }
    }

    public class SectionProductFamilyTranslation
    {
        public long ProductFamilyID { get; set; }
        public int LanguageID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public SectionProductFamilyTranslation()
        {
        }

        public SectionProductFamilyTranslation(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// An ingredient that can be removed from (Without) or added to (Extra) a product. On a cart
    /// line, setting Quantity raises CartItemIngredientChanged.
    /// </summary>
    public class SectionProductIngredient
    {
        public enum TypeEnum
        {
            Without,
            Extra
        }

        public event EventHandler CartItemIngredientChanged;

        internal int quantity;

        public int Id { get; set; }
        public long ProductID { get; set; }
        public long ProductIngredientID { get; set; }
        public int Type { get; set; }
        public TypeEnum IngredientType { get { return (TypeEnum)Type; } }
        public int MaxQuantity { get; set; }
        public string GroupTag { get; set; }
        public SectionProductObject Ingredient { get; set; }

        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity == value)
                    return;
                quantity = value;
                CartItemIngredientChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class SectionProductDeliveryExclusion
    {
        public long ProductID { get; set; }
        public int? DeliveryTypeID { get; set; }
    }

    /// <summary>
    /// A weekday (System.DayOfWeek numbering) on which a product is not sold.
    /// </summary>
    public class SectionProductDayExclusion
    {
        public long ProductID { get; set; }
        public int DayOfWeek { get; set; }
    }

    public class SectionProductCharacteristic
    {
        public long ProductID { get; set; }
    }

    /// <summary>
    /// The product that ProductID can be upgraded to.
    /// </summary>
    public class SectionProductUpgrade
    {
        public long ProductID { get; set; }
        public long ProductUpgradeID { get; set; }
    }

    /// <summary>
    /// A highlighted product and the stores and brands it is highlighted in.
    /// </summary>
    public class SectionProductHighlight
    {
        public long ProductID { get; set; }
        public List<SectionProductHighlightStore> Stores { get; set; }
        public List<SectionProductHighlightBrand> Brands { get; set; }
    }

    public class SectionProductHighlightStore
    {
        public long StoreID { get; set; }
    }

    public class SectionProductHighlightBrand
    {
        public long BrandID { get; set; }
    }

    /// <summary>
    /// A store's product groups, shown as extra families.
    /// </summary>
    public class ProductGroup
    {
        public List<SectionProductGroup> sectionProductGroups { get; set; }
        public List<SectionProductGroupProduct> sectionProductGroupProducts { get; set; }
    }

    public class SectionProductGroup
    {
        public long ProductGroupID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
    }

    public class SectionProductGroupProduct
    {
        public long ProductGroupID { get; set; }
        public long ProductID { get; set; }
    }

    /// <summary>
    /// One level of a menu with the products that can be chosen on it.
    /// </summary>
    public class MenuLevel
    {
        public string Name { get; set; }
        public int Level { get; set; }
        public int? MenuSize { get; set; }
        public List<SectionProductObject> Products { get; set; }
    }

    public class StockChangedArgs : EventArgs
    {
        public bool HasStock { get; private set; }

        public StockChangedArgs(bool hasStock)
        {
            HasStock = hasStock;
        }
    }
}
