// Stands in for the restaurant platform's API server and the payment services behind it: the data
// of its payments (each payment asked for an order or a table's bill, with its method, token and
// total; the MB WAY promotions of the stores; the cards clients register with Altice Pay) and of
// the mobile payment service (its MB WAY payment documents). A payment stays unpaid until a test
// marks it paid (MarkPaid, or a document's Paid): no route does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiServer
{
    public partial class State
    {
        public List<Payment> Payments { get; set; } = new List<Payment>();
        public List<MBWayPromotion> MBWayPromotions { get; set; } = new List<MBWayPromotion>();
        public List<AlticePayCard> AlticePayCards { get; set; } = new List<AlticePayCard>();
        public List<MobilePaymentDocument> MobilePayments { get; set; } = new List<MobilePaymentDocument>();

        /// <summary>The latest payment asked for the transaction.</summary>
        public Payment PaymentOf(string transactionId)
        {
            return Payments.LastOrDefault(p => p.TransactionID.ToString() == transactionId);
        }

        /// <summary>
        /// What the payment service tells the platform once the payer has paid: the transaction's
        /// latest payment and its order become paid.
        /// </summary>
        public void MarkPaid(long transactionId)
        {
            PaymentOf(transactionId.ToString()).Paid = true;
            foreach (var order in Orders.Where(o => o.TransactionID == transactionId))
                order.Paid = true;
        }
    }

    /// <summary>
    /// A payment asked for a transaction: an order's, or one of its own for the bill open on a table
    /// (TableToken). PaymentCode is the store's payment method as the app names it; Token what the
    /// app sent with it (a card's token, a phone number, the cash handed over…). Reference is the
    /// payment's token at the payment service, which its confirmations name; ProcessID the terminal
    /// process a kiosk or an MB terminal confirmed it with; CardToken the Altice Pay card chosen.
    /// </summary>
    public class Payment
    {
        public long TransactionPaymentID { get; set; }
        public long TransactionID { get; set; }
        public long StoreID { get; set; }
        public long? ClientID { get; set; }
        public int? PaymentCode { get; set; }
        public string Token { get; set; }
        public decimal Total { get; set; }
        public DateTime Date { get; set; }
        public string Reference { get; set; }
        public string TableToken { get; set; }
        public long? ProcessID { get; set; }
        public string CardToken { get; set; }
        public bool Paid { get; set; }
        public bool Cancelled { get; set; }
    }

    /// <summary>A store's discount for paying with MB WAY, in percent of the total.</summary>
    public class MBWayPromotion
    {
        public long StoreID { get; set; }
        public decimal Percentage { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A card a client registered with Altice Pay; Token stands for it in payments.</summary>
    public class AlticePayCard
    {
        public string Token { get; set; }
        public long ClientID { get; set; }
        public string Name { get; set; }
        public string Last4 { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    /// <summary>A payment document of the mobile payment service: an MB WAY payment sent to a phone.</summary>
    public class MobilePaymentDocument
    {
        public long DocumentId { get; set; }
        public string LocalStoreID { get; set; }
        public string LocalDocumentID { get; set; }
        public decimal DocumentTotal { get; set; }
        public string PayMethodCode { get; set; }
        public string Phone { get; set; }
        public bool Paid { get; set; }
    }
}
