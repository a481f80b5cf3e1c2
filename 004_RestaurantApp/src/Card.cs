/*
 * Loyalty card data as read for a customer: money and points balances, the vouchers and prizes
 * that can be rebated, fiscal and delivery details, and how use of the card is authorized. Voucher
 * keeps its kind as a raw int and exposes it as an enum through a read-only cast.
 */
using System;
using System.Collections.Generic;


namespace RestaurantApp
{
    public class CardInformation
    {
        public string CardNumberOriginal { get; set; }

        public string CardNumber { get; set; }

        public decimal MoneyBalance { get; set; }

        public int PointsBalance { get; set; }

        /// <summary>
        /// Vouchers and Prizes may be null when not filled in; nothing here creates the lists.
        /// </summary>
        public List<Voucher> Vouchers { get; set; }

        public string Token { get; set; }

        public string ExtraInfo { get; set; }

        public string TaxNumber { get; set; }

        public bool AllowPartialVouchersRebate { get; set; }

        public bool AllowPartialBalanceRebate { get; set; }

        public AuthorizationTypeEnum AuthorizationType { get; set; }

        public int? TransactionPoints { get; set; }

        public List<Prize> Prizes { get; set; }

        public string FiscalName { get; set; }

        public string FiscalAddress { get; set; }

        public string FiscalAddressPostalcode { get; set; }

        public string FiscalAddressCity { get; set; }

        public string DeliveryAddress { get; set; }

        public string DeliveryAddressPostalcode { get; set; }

        public string DeliveryAddressCity { get; set; }

        public string DeliveryAddressPhone { get; set; }

        public string DeliveryEmail { get; set; }

        public bool? PrintPointsWithoutConversionFactor { get; set; }

        public int? PointsWithoutConversionFactor { get; set; }

        /// <summary>
        /// Values run from zero, as implicit numbering gives: None 0, Cellphone 1, Pin 2.
        /// </summary>
        public enum AuthorizationTypeEnum
        {
            None = 0, 
            Cellphone,
            Pin
        };
    }

    public class Voucher
    {
        public string ID { get; set; }

        public decimal Value { get;  set; }

        public string Description { get;  set; }

        public string ValidFrom { get;  set; }

        public string ValidTo { get;  set; }

        public bool Selected { get; set; }

        public int Type
        {
            get;
            set;
        }
        /// <summary>
        /// Casts Type without a range check: 2 gives Percentage, while a value outside 1 to 3, such
        /// as 0, yields an enum value with no name.
        /// </summary>
        public VoucherTypeEnum VoucherType
        {
            get
            {
                return (VoucherTypeEnum)Type;
            }
        }

        public enum VoucherTypeEnum
        {
            Money = 1,
            Percentage = 2,
            Product = 3
        };
    }

    /// <summary>
    /// Holds an id, a name and a decimal discount value.
    /// </summary>
    public class Prize
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public decimal DiscountValue { get; set; }
    }
}
