// Stands in for the restaurant platform's API server: the data of its order service (the orders
// placed in the stores with their lines and payment state, the stores' tables with the accumulator
// their orders go to) and the shopping codes clients activate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiServer
{
    public partial class State
    {
        /// <summary>The last transaction id given, to an order or a reservation's order: one numbering for both.</summary>
        public long LastTransactionID { get; set; }
        /// <summary>The last payment id given, likewise.</summary>
        public long LastTransactionPaymentID { get; set; }
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<Table> Tables { get; set; } = new List<Table>();
        public List<ShoppingCode> ShoppingCodes { get; set; } = new List<ShoppingCode>();

        public long NewTransactionID()
        {
            return ++LastTransactionID;
        }

        public long NewTransactionPaymentID()
        {
            return ++LastTransactionPaymentID;
        }

        /// <summary>The table of the store that the token (its QR code) or accumulator number names.</summary>
        public Table Table(long? storeId, string tokenOrAccumulator)
        {
            return Tables.FirstOrDefault(t => (storeId == null || t.StoreID == storeId) && tokenOrAccumulator != null
                && (t.Token == tokenOrAccumulator || t.Accumulator.ToString() == tokenOrAccumulator));
        }

        /// <summary>The orders on the table's open bill (its current process).</summary>
        public IEnumerable<Order> OnTable(Table table)
        {
            return Orders.Where(o => table.WinRestProcessID != null && o.TableToken == table.Token && o.WinRestProcessID == table.WinRestProcessID);
        }
    }

    /// <summary>
    /// An order placed in a store. ClientID is null for one made at a kiosk or a table for no
    /// client; StatusID 1 placed, 2 preparing, 3 ready, 4 delivered. A payment asked for with the
    /// order (TransactionPaymentID) starts unpaid.
    /// </summary>
    public class Order
    {
        public long TransactionID { get; set; }
        public long? TransactionPaymentID { get; set; }
        public long? ClientID { get; set; }
        public long StoreID { get; set; }
        public string LocalAppId { get; set; }
        /// <summary>When the order was placed.</summary>
        public DateTime Date { get; set; }
        /// <summary>When the client wants it.</summary>
        public DateTime OrderDate { get; set; }
        public int DeliveryType { get; set; }
        public short StatusID { get; set; }
        public bool Paid { get; set; }
        public bool Kiosk { get; set; }
        public string TableToken { get; set; }
        public long? WinRestProcessID { get; set; }
        public string LoyaltyCard { get; set; }
        public string LoyaltyToken { get; set; }
        public int? DeliverySlotTypeId { get; set; }
        public decimal Discount { get; set; }
        /// <summary>What the lines come to, less the discount.</summary>
        public decimal Total { get; set; }
        public List<OrderLine> Lines { get; set; } = new List<OrderLine>();
    }

    /// <summary>A line as the app numbered it; a menu choice or an ingredient names its line in ParentLine.</summary>
    public class OrderLine
    {
        public int Line { get; set; }
        public int? ParentLine { get; set; }
        public long ProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Total { get; set; }
    }

    /// <summary>
    /// A table of a store: its QR code carries Token; its orders go to Accumulator. WinRestProcessID
    /// is the bill open on it (null when the table is free).
    /// </summary>
    public class Table
    {
        public long StoreID { get; set; }
        public int TableNumber { get; set; }
        public string TableName { get; set; }
        public string Token { get; set; }
        public int Accumulator { get; set; }
        public long? WinRestProcessID { get; set; }
        public DateTime? BillRequestDate { get; set; }
    }

    /// <summary>A code handed out by a shopping; a client activates it once.</summary>
    public class ShoppingCode
    {
        public string Code { get; set; }
        public long ShoppingId { get; set; }
        public long? ClientID { get; set; }
        public DateTime? ActivationDate { get; set; }
    }
}
