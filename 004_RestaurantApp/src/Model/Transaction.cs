using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    /// <summary>
    /// An order of the user, as the transaction history returns it.
    /// </summary>
    public class Transaction
    {
        public long TransactionId { get; set; }
        public short StatusID { get; set; }
        public long StoreID { get; set; }
        public DateTime Transaction_Date { get; set; }
        public List<TransactionItem> Products { get; set; }
    }

    /// <summary>
    /// One line of an order; a sub-line (menu choice, ingredient, packaging) names its parent in
    /// ParentLine.
    /// </summary>
    public class TransactionItem
    {
        public int Line { get; set; }
        public int? ParentLine { get; set; }
        public long ProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Total { get; set; }
    }

    /// <summary>
    /// A store's table: its number and name, the accumulator its orders go to, what its open bill
    /// comes to and when the bill was asked for.
    /// </summary>
    public class TableDetails
    {
        public long StoreID { get; set; }
        public int TableNumber { get; set; }
        public string TableName { get; set; }
        public int Accumulator { get; set; }
        public double Total { get; set; }
        public DateTime? BillRequestDate { get; set; }
    }

    /// <summary>
    /// One requested line of a table's accumulator.
    /// </summary>
    public class TableDetailsLine
    {
        public int Quantity { get; set; }
        public int? parentId { get; set; }
    }

    /// <summary>
    /// A payment method accepted by a store.
    /// </summary>
    public class PaymentMethodStore
    {
        public enum PayMethodType
        {
            CREDIT_CARD_SIBS,
            MBWAY_DPG
        }

        public long StoreId { get; set; }
        public int? MethodTypeId { get; set; }
        public PayMethodType MethodType { get; set; }
        public string ExternalAPI { get; set; }
        public string ExternalAPIKey { get; set; }
        public decimal? MinimumValueForPurchases { get; set; }
    }
}
