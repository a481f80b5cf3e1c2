/*
 * Carries a payment's status: transaction id, paid flag, latest result code, reservation flag and
 * values returned by external gateways.
 */
namespace RestaurantApp
{
	public class PaymentStatusResponse
	{
		public long TransactionId { get; set; }
		public bool Paid { get; set; }
		public string LatestResultCode { get; set; }
		public bool Reservation { get; set; }

		// External Gateways
		public string ShortTransactionId { get; set; }
		public string Token { get; set; }
		public decimal Value { get; set; }
		public string ClientReference { get; set; }
	}
}
