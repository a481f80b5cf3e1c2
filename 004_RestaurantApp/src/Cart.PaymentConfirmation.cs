/*
 * Handles the payment stage of a cart. It reads a loyalty card from a JSON reply, moves the cart
 * status between payment stages, and obtains SEQR, SIBS or Altice payment callbacks. It then polls
 * the store until the payment is confirmed. The methods share cart state: PayMethod,
 * TransactionId, Callback, StatusCart and the ConfirmingPayment flag. The URL methods set
 * PayMethod before calling OrderAndPay, and the OrderAndPay* methods then poll through
 * GetPaymentConfirmation.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        void GetParssedLoyaltyCard(string content)
        {
            // Loyalty data is cleared first, so malformed content, a missing
            // LoyaltyCardInformation or a null Token all leave the cart without a loyalty card,
            // because the empty catch swallows parse errors.
            ResetLoyalty();

            try
            {
                dynamic loyaltyCard = JsonConvert.DeserializeObject(content);
                if (loyaltyCard.LoyaltyCardInformation != null)
                {
                    // The dynamic sub-object is serialized back to JSON and deserialized again to
                    // get a typed CardInformation.
                    var loyaltyCardInformation = JsonConvert.DeserializeObject<CardInformation>(JsonConvert.SerializeObject(loyaltyCard.LoyaltyCardInformation));
                    if (loyaltyCardInformation != null)
                    {
                        // A card is applied only when it carries a token; without one the reset
                        // state stays.
                        if (loyaltyCardInformation.Token != null)
                        {
                            LoyaltyCard = loyaltyCardInformation.CardNumber;
                            LoyaltyToken = loyaltyCardInformation.Token;
                            LoyaltyExtraInfo = loyaltyCardInformation.ExtraInfo;
                            LoyaltyCardInformation = loyaltyCardInformation;
                            LoyaltyCardInformation.CardNumberOriginal = loyaltyCardInformation.CardNumberOriginal;

                            // The client's tax number is overwritten only when UseLoyaltyTaxNumber
                            // is set; otherwise the one already on the cart is kept.
                            if (UseLoyaltyTaxNumber)
                            {
                                ClientTaxNumber = loyaltyCardInformation.TaxNumber;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void SendOrder()
        {
            StatusCart = StatusCartEnum.PaymentBegins;
        }

        public void SendForPayment()
        {
            StatusCart = StatusCartEnum.WaitingForPayment;
        }

        public string GetSeqrURL(PaymentMethodStore payMethod, DateTime date)
        {
            // A minimum of null or zero means no minimum; below a positive minimum, or when the
            // order is not placed, null is returned.
            if (payMethod.MinimumValueForPurchases != null && payMethod.MinimumValueForPurchases > 0 && Total < payMethod.MinimumValueForPurchases)
                return null;
            
            // PayMethod is set before OrderAndPay so that the order uses the chosen method.
            this.PayMethod = payMethod;

            if (OrderAndPay(date) != ValidationResult.OK)
                return null;

            return Callback.Replace("HTTP", "seqr");
        }

        public ValidationResult OrderAndPaySeqr(DateTime? orderTime = null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;
            return (GetPaymentConfirmation() == PaymentResult.success) ? ValidationResult.OK : ValidationResult.PaymentFailed;
        }

        public string GetSibsURL(PaymentMethodStore payMethod, DateTime date)
        {
            var result = GetSibsURLValidation(payMethod, date);
            
            if (result != ValidationResult.OK)
                return null;
            
            return Callback;
        }

        public ValidationResult GetSibsURLValidation(PaymentMethodStore payMethod, DateTime date)
        {
            // This applies the same minimum rule as GetSeqrURL, but it reports MinimumValueError
            // instead of returning null.
            if (payMethod.MinimumValueForPurchases != null && payMethod.MinimumValueForPurchases > 0 && Total < payMethod.MinimumValueForPurchases)
                return ValidationResult.MinimumValueError;

            // An order that already has a transaction and a callback is reused rather than placed
            // again. OrderAndPaySibs clears Callback, which lets the next call here place a new
            // order.
            if (TransactionId > 0 && !String.IsNullOrEmpty(Callback))
                return ValidationResult.OK;

            this.PayMethod = payMethod;
            string creditCardTokens = null;

            if (PayMethod.MethodType == PaymentMethodStore.PayMethodType.CREDIT_CARD_SIBS)
            {
                // Expired cards of this bank key are removed before the tokens of the others are
                // collected.
                manager.DeleteAllCards(PayMethod.ExternalAPIKey, true);
                // The saved-card tokens go to OrderAndPay so the payment page can offer stored
                // cards.
                creditCardTokens = GetCreditCardTokens(PayMethod); 
            }

            return OrderAndPay(date, creditCardTokens);
        }

        public string GetSibsURLForTransaction(PaymentMethodStore payMethod, long transactionID)
        {
            // Unlike GetSibsURLValidation, this method applies no minimum-value check and no
            // expired-card cleanup. It sends payment for an existing transaction through
            // SendPaymentOnly.
            this.TransactionId = transactionID;
            this.PayMethod = payMethod;

            string creditCardTokens = null;

            if (PayMethod.MethodType == PaymentMethodStore.PayMethodType.CREDIT_CARD_SIBS)
            {
                creditCardTokens = GetCreditCardTokens(PayMethod);
            }

            SendPaymentOnly(creditCardTokens);

            return Callback;
        }

        public ValidationResult RequestToPayWithAltice(long transactionID, string token, int MethodTypeId)
        {
            try
            {
                // The body is built by hand. For example, transaction 42, method 3 and no token
                // give {"TransactionId":42,"PaymentCode":3}.
                var cartString = "{";
                
                cartString += "\"TransactionId\":" + transactionID.ToString() + ",";

                cartString += "\"PaymentCode\":" + MethodTypeId.ToString();

                if(token != null)
                {
                    cartString += ",\"Token\":\"" + token + "\"";
                }

                cartString += "}";

                HttpContent content = new StringContent(cartString, System.Text.Encoding.UTF8, "application/json");
                var response = manager.http.postRestResponse("api/transaction/pay", content);

                ParseOrderResponse(response);
            }
            catch (Exception)
            {
                // Any failure, including one thrown while parsing the response, is reported as a
                // store communication failure.
                return ValidationResult.StoreCommunicationFailure;
            }

            return ValidationResult.OK;
        }

        public ValidationResult OrderAndPaySibs(DateTime? orderTime = null, DateTime? cardExpiryDate = null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;

            var result = (GetPaymentConfirmation(null, cardExpiryDate) == PaymentResult.success) ? ValidationResult.OK : ValidationResult.PaymentFailed;
            
            // Callback is cleared whatever the result, so a later GetSibsURLValidation does not
            // reuse this transaction.
            Callback = "";
            return result;
        }

        public ValidationResult OrderAndPayAltice()
        {
            StatusCart = StatusCartEnum.WaitingForPayment;
            

            var result = (GetPaymentConfirmation(null, null) == PaymentResult.success) ? ValidationResult.OK : ValidationResult.PaymentFailed;
            
            Callback = "";

            return result;
        }

        public PaymentResult GetPaymentConfirmation(int? attempts = null, DateTime? cardExpiryDate = null)
        {
            // An outside call made while a confirmation is running gets wait at once. Retries pass
            // attempts, so they bypass this guard.
            if (ConfirmingPayment && attempts == null)
            {
                return PaymentResult.wait;
            }

            ConfirmingPayment = true;

            String getPaymentURL = string.Format("api/transaction/payment/get?transactionId={0}", TransactionId);

            if(attempts != null)
            {
                getPaymentURL += "&attempts=" + attempts;
                // Each retry waits two seconds before querying, and the attempt count is sent to
                // the server.
                Task.Delay(2000).Wait();
            }

            HTTPUtils http = manager.http.Clone(120);

            var start = DateTime.Now;
            string cardId = null;

            try
            {
                JObject json = JObject.Parse(http.getRestResponse(getPaymentURL));

                // Json.NET renders a boolean true as "True", which is what the check below
                // compares against.
                var paid = json["Paid"].ToString();
                var latestResultCode = json["LatestResultCode"].ToString();
                ShortTransactionId = json["ShortTransactionId"].ToString();

                try
                {
                    // A missing Token yields a null token, and the resulting exception is
                    // swallowed, so cardId stays null.
                    cardId = json["Token"].ToString();
                }
                catch
                {
                }

                if (paid == "True")
                {
                    if (!String.IsNullOrEmpty(cardId))
                        try
                        {
                            // A card with no known expiry gets a far-future date. Failures while
                            // saving it are ignored so that they do not turn a successful payment
                            // into a failure.
                            var card = new CreditCard { StoreId = storeId, Description = null, CustomerId = cardId, SourceId = "", ExpireDate = cardExpiryDate ?? new DateTime(2099, 1, 1), BankEntity = PayMethod?.ExternalAPIKey};
                            manager.SaveCard(card, PayMethod?.ExternalAPIKey);
                        }
                        catch { }

                    StatusCart = StatusCartEnum.PaymentOK;
                    ConfirmingPayment = false;
                    return PaymentResult.success;
                }

                else if (latestResultCode == "REJECTED" || latestResultCode == "CANCELED")
                {
                    ConfirmingPayment = false;
                    return PaymentResult.rejected;
                }

                // A pending first call retries exactly once. For example, if the request took 5.3
                // s, (int)5.3 / 2 + 1 = 3 attempts is passed, and that call returns its own
                // result.
                if (!attempts.HasValue)
                {
                    var elapsedSeconds = (DateTime.Now - start).TotalSeconds;
                    return GetPaymentConfirmation(((int)elapsedSeconds / 2) + 1, cardExpiryDate);
                }
            }
            catch (Exception)
            {
                // A failed first request, such as a timeout or a missing Paid field, gets the same
                // single retry.
                if (!attempts.HasValue)
                {
                    var elapsedSeconds = (DateTime.Now - start).TotalSeconds;
                    return GetPaymentConfirmation(((int)elapsedSeconds / 2) + 1, cardExpiryDate);
                }
            }
            

            // This point is reached by a retry that is still pending or that failed. It clears the
            // flag so that a later call can poll again.
            ConfirmingPayment = false;
            return PaymentResult.wait;
        }
    }
}
