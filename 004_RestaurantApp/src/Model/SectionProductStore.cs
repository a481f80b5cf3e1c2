/*
 * Holds a product's settings in one store: normal and happy-hour prices, discount, highlighting,
 * stock, next production time, availability and publication flags, plus a culture name.
 */
using System;


namespace RestaurantApp.Model
{
    public class SectionProductStore : GenericObject
    {

        public long? ID { get; set; }
        public long ProductID { get; set; }// FK
        public long StoreID { get; set; }// FK
        public decimal? Price { get; set; }
        public decimal? PriceHappyHour { get; set; }
        public bool Highlighted { get; set; }
        public bool HighlightOrder { get; set; }
        /// <summary>
        /// GetProductsByMenu treats a null Stock as 0 when hiding products of validated families.
        /// </summary>
        public decimal? Stock { get; set; }
        public long? StockID { get; set; }
        public decimal? Discount { get; set; }
        public DateTime? ProductionNextTime { get; set; }
        public bool? Available { get; set; }
        public bool? Published { get; set; }
        /// <summary>
        /// Defaults to "pt-PT" when not set.
        /// </summary>
        public string CultureInfo { get; set; } = "pt-PT";
      
    }
}
