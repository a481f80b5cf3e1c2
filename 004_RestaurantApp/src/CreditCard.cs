/*
 * Holds a stored payment card for a store: source and customer ids, description, short card
 * number, bank, default flag and expiry date.
 */
namespace RestaurantApp
{
    using System;

    public class CreditCard
    {
        public long StoreId { get; set; }
        public string SourceId { get; set; }
        public string CustomerId { get; set; }
        public string Description { get; set; }
        public string ShortCardNumber { get; set; }
        public string BankEntity { get; set; }
        public bool? IsDefault { get; set; }
        public DateTime ExpireDate { get; set;	}
    }
}
