/*
 * Plain data classes shaped as a payment record: the payment itself with its amounts, status and
 * confirm and cancel URLs, the card it used and the merchant that received it. Property names keep
 * a lowercase, underscored spelling, so a deserializer that matches by name needs keys spelled
 * exactly the same way.
 */
using System;

namespace RestaurantApp
{
    public class AlticeResponse
    {
        public AlticeCardResponse card { get; set; }

        public string cardsecure_url_confirm { get; set; }

        public string cardsecure_url_cancel { get; set; }

        public string currency { get; set; }

        public string id { get; set; }

        public string ipaddress { get; set; }

        public string ext_invoiceid { get; set; }

        public string type { get; set; }

        public string channel { get; set; }

        public DateTime modified_date { get; set; }

        public string notes { get; set; }

        public string user_notes { get; set; }

        /// <summary>
        /// Items stay untyped objects, so the shape of each element is left to whatever reads the
        /// array.
        /// </summary>
        public object[] items { get; set; }

        public bool refundable { get; set; }

        public float fee { get; set; }

        public float amount { get; set; }

        public float amount_net { get; set; }

        public AlticeMerchantResponse merchant { get; set; }

        public DateTime date { get; set; }

        public string method { get; set; }

        public string status { get; set; }
    }

    public class AlticeCardResponse
    {
        public string token { get; set; }

        public string last4 { get; set; }

        public string type { get; set; }

        /// <summary>
        /// Card validity is kept as text, not as a date.
        /// </summary>
        public string valdate { get; set; }

        public bool expired { get; set; }
    }

    public class AlticeMerchantResponse
    {
        public string id { get; set; }

        public string name { get; set; }

        public string email { get; set; }
    }
}
