/*
 * Request models for creating and paying a transaction: a store and date, the ordered products,
 * any booked resources, invoice, delivery and loyalty details, plus device and workstation data.
 * Products can nest, because each carries its own ingredient list of the same type and an optional
 * parent ID. Each resource booking carries its own extras. Most scalar fields are nullable, so a
 * caller can leave them unset.
 */
using System;
using System.Collections.Generic;
using RestaurantApp;
using RestaurantApp.Model;
using System.Runtime.Serialization.Json;

namespace RestaurantApp
{
    public class NewTransactionPayModel
    {
        public long? StoreId { get; set; }

        public long? TransactionId { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an unset Date holds DateTime.MinValue rather than null,
        /// unlike CreationDate and DeliveryDate.
        /// </summary>
        public DateTime Date { get; set; }

        public List<NewTransactionProductModel> Products { get; set; }

        public List<NewResourceModel> Resources { get; set; }

        public int? PaymentCode { get; set; }

        public string InvoiceTaxNumber { get; set; }

        public string InvoiceName { get; set; }

        public string InvoiceAddress { get; set; }

        public string InvoiceExtraInfo { get; set; }

        public int? Language { get; set; }

        public string Token { get; set; }

        public int? DeliveryType { get; set; }

        public long? DeliveryAddressId { get; set; }

        /// <summary>
        /// PaymentReservation and IsClientUser are plain bools, so unlike the nullable fields they
        /// always carry a value, false when unset.
        /// </summary>
        public bool PaymentReservation { get; set; }

        public Guid? LocalAppId { get; set; }

        public long? ClientID { get; set; }

        public bool IsClientUser { get; set; }

        public string AccumulatorToken { get; set; }

        public string DeviceUID { get; set; }

        public int? Workstation { get; set; }

        public string LoyaltyCard { get; set; }

        public string LoyaltyToken { get; set; }

        public string LoyaltyVouchersToRebate { get; set; }

        public decimal? LoyaltyValueToRebate { get; set; }

        public string LoyaltyExtraInfo { get; set; }

        public decimal? DiscountLoyalty { get; set; }

        public string LoyaltyPrint { get; set; }

        public string LoyaltyPromotionCode { get; set; }

        public string PhoneNumberForNotification { get; set; }

        public DateTime? CreationDate { get; set; }

        public long? DeliveryProviderID { get; set; }

        public string LoyaltyPrizesToRebate { get; set; }
        public string WinrestRequest { get; set; }

        public int? WinrestAccumulator { get; set; }

        public bool? KioskRegister { get; set; }


        public DateTime? DeliveryDate { get; set; }

        public long? DeliverySlotTypeId { get; set; }


        public string ExternalCode { get; set; }

        public long? ProcessID { get; set; }

        public string ClientNameAlias { get; set; }

        public int? CTTOnline { get; set; }

    }


    public class NewTransactionProductModel
    {
        /// <summary>
        /// ParentID lets a line refer to another line's ID; both may be left null.
        /// </summary>
        public int? ID { get; set; }

        public int? ParentID { get; set; }

        public long ProductId { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Quantity is an int and the money values are decimals, so totals built from them avoid
        /// binary rounding.
        /// </summary>
        public int Quantity { get; set; }

        public decimal Value { get; set; }

        public decimal TotalMenu { get; set; }

        public decimal DiscountValue { get; set; }

        public long? PromotionId { get; set; }

        public int? ExternalDiscountGroup { get; set; }

        public string ExternalName { get; set; }

        public string ExternalId { get; set; }

        public long? ProductFamilyID { get; set; }

        public decimal? DiscountLoyalty { get; set; }

        // Ingredients
        public List<NewTransactionProductModel> Ingredients { get; set; }

        public decimal? PVPValue { get; set; }

        public string Observations { get; set; }
    }

    public class NewResourceModel
    {
        public long ResourceMatrixID { get; set; }

        public long ResourcePeriodID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// Extras list the per-type quantities added to this booking for the StartDate to EndDate
        /// span.
        /// </summary>
        public List<DetailExtra> Extras { get; set; }

        public decimal? Discount { get; set; }
    }

    /// <summary>
    /// Public fields rather than properties; Newtonsoft and DataContractJsonSerializer both write
    /// public fields of a type that has no data contract attributes.
    /// </summary>
    public class DetailExtra
    {
        public long ResourceTypeId;

        public int Quantity;
    }
}
