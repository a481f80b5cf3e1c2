/*
 * Places orders for the cart and pays for them through several payment methods, posting order JSON
 * to the store API over the manager's HTTP client. Each public OrderAndPay… entry point sets
 * PayMethod and StatusCart, then calls the shared OrderAndPay method, which checks the order,
 * sends it, and maps API errors to ValidationResult values. Several entry points then wait on
 * GetPaymentConfirmation before setting PaymentOK. ParseOrderResponse copies the server's reply
 * into the cart, including TransactionId. Once TransactionId is set, a later OrderAndPay call only
 * sends the payment through SendPaymentOnly. Order sends the same JSON without payment.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        /// <summary>
        /// Asks the API for an MB Way token for this phone and the discounted total. Returns null
        /// when the response is null or any exception occurs; newTotal then stays at
        /// TotalWithDiscount and description stays empty.
        /// </summary>
        public string GetMBWayToken(string phone, out decimal newTotal, out string description)
        {
            // The phone is URL-encoded. The total is formatted with two decimals and a dot
            // whatever the culture, so 12.5 becomes "12.50" and a comma culture's "12,50" is
            // rewritten to "12.50".
            var URI = string.Format("api/transaction/GetMBWayTokenWihtPromotion?storeId={0}&phone={1}&total={2}", this.storeId, WebUtility.UrlEncode(phone), this.TotalWithDiscount.ToString("0.00").Replace(",", "."));
            newTotal = this.TotalWithDiscount;
            description = "";
            try
            {
                string result = this.manager.http.getRestResponse(URI);
                if (result == null)
                    return null;

                MBWayToken res = Utils.Deserialize<MBWayToken>(result);
                // The phone is kept only after a successful parse, because OrderAndPayMBWAYToken
                // later appends MBWayPhone to the token string.
                this.MBWayPhone = phone;
                newTotal = res.NewTotal;
                description = res.Description;
                return res.Token;
            }
            catch (Exception)
            {
            }
            return null;
        }
        
        /// <summary>
        /// Pays with a stored card by passing its ids as a token in the form
        /// "CustomerId&amp;SourceId". A null card returns PaymentFailed without contacting the API.
        /// </summary>
        public ValidationResult OrderAndPayStripe(PaymentMethodStore payMethod, CreditCard card, DateTime? orderTime = null)
        {
            if (card == null)
                return ValidationResult.PaymentFailed;

            return OrderAndPayStripe(payMethod, card.CustomerId + "&" + card.SourceId, orderTime);
        }

        /// <summary>
        /// Pays by Stripe token and, on success, can save the card. Year and month are needed only
        /// when saveCard is true. StatusCart goes to WaitingForPayment at once and becomes
        /// PaymentOK only after a confirmed payment.
        /// </summary>
        public ValidationResult OrderAndPayStripe(PaymentMethodStore payMethod, string token, DateTime? orderTime = null, bool saveCard = false, string cardDescription=null, int? year=null, int? month=null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;
            if(saveCard)
            {
                // The "&SaveCard" suffix travels with the token so the server returns a
                // ResponseToken holding the customer and source ids.
                token += "&SaveCard";
            }

            PayMethod = payMethod;

            ValidationResult res = OrderAndPay(orderTime, token);
            if (res != ValidationResult.OK)
                return res;


            // A successful OrderAndPay only means the order was accepted; the payment result comes
            // from GetPaymentConfirmation.
            if (GetPaymentConfirmation() == PaymentResult.success)
            {
                try
                {
                    // ResponseToken is split on '&': the first part becomes CustomerId and the
                    // second SourceId. A token without '&', or a null year or month, throws inside
                    // this try, so the card is not saved but the payment still counts as OK.
                    if (saveCard && ResponseToken != null)
                    {
                        // ExpireDate is the first day of the month after the given one. For
                        // example, month 12 rolls into 1 January of the next year.
                        var card = new CreditCard
                        {
                            StoreId = storeId,
                            Description = cardDescription,
                            CustomerId = ResponseToken.Split('&')[0],
                            SourceId = ResponseToken.Split('&')[1],
                            ExpireDate = new DateTime(year.Value, month.Value, 1).AddMonths(1),
                            BankEntity = payMethod.ExternalAPI
                        };
                        manager.SaveCard(card, payMethod.ExternalAPI);
                    }
                }
                catch 
                {
                }

                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;

            }
            return ValidationResult.PaymentFailed;
        }
                
        /// <summary>
        /// Cash payment: the amount handed over is sent as the token, so 20 becomes "20.00". No
        /// confirmation is polled, so an accepted order is marked PaymentOK right away.
        /// </summary>
        public ValidationResult OrderAndPayStoreCash(PaymentMethodStore payMethod, double payWith, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null, string clientNameAlias = null, long? clientID = null)
        {
            PayMethod = payMethod;

            ValidationResult res = OrderAndPay(orderTime, payWith.ToString("0.00").Replace(",", "."), clientID, IsClientUser, workstation, clientNameAlias);
            if (res == ValidationResult.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            return res;
        }

        /// <summary>
        /// Works like the cash path, but first drops the loyalty card and token and sends no client
        /// id.
        /// </summary>
        public ValidationResult OrderAndPayUnifo(PaymentMethodStore payMethod, double payWith, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            PayMethod = payMethod;
            LoyaltyCard = null;
            LoyaltyToken = null;

            ValidationResult res = OrderAndPay(orderTime, payWith.ToString("0.00").Replace(",", "."), null, IsClientUser, workstation);
            if (res == ValidationResult.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            return res;
        }


        /// <summary>
        /// Card payment at the store: no token is sent, and the cart becomes PaymentOK only when
        /// GetPaymentConfirmation reports success.
        /// </summary>
        public ValidationResult OrderAndPayStoreCard(PaymentMethodStore payMethod, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            PayMethod = payMethod;

            ValidationResult res = OrderAndPay(orderTime, IsClientUser: IsClientUser, workstation: workstation);
            if (res != ValidationResult.OK)
                return res;

            if (GetPaymentConfirmation() == PaymentResult.success)
            {
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Returns WinRestRequest after the order is placed, or null when both attempts fail.
        /// </summary>
        public string OrderAndPayMB(PaymentMethodStore payMethod, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null, string clientNameAlias = null)
        {
            PayMethod = payMethod;
            // The cart is marked paid before the order is sent; payment completes outside the app.
            // If no order is placed, the cart gets its former status back.
            var status = StatusCart;
            StatusCart = StatusCartEnum.PaymentOK;
            if (this.Store.store.LoyaltySystem == 4)
                this.CleanLoyalty();

            // A failed OrderAndPay is retried once with the same arguments before the saved status
            // is restored.
            if (OrderAndPay(orderTime, null, null, IsClientUser, workstation, clientNameAlias) != ValidationResult.OK)
            {
                if (OrderAndPay(orderTime, null, null, IsClientUser, workstation, clientNameAlias) != ValidationResult.OK)
                {
                    StatusCart = status;
                    return null;
                }
            }

            return WinRestRequest;
        }
        public ValidationResult OrderAndPayMBWAYToken(string token)
        {
            // The MB Way token is sent as '#'-separated fields: user token, MB Way token, Date
            // ticks (now when no Date was set), order time text and the phone from GetMBWayToken.
            var date = this.Date ?? DateTime.Now;
            // The order time is sent in UTC with an offset suffix, while the ticks field uses the
            // unconverted date.
            var orderDate = date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz");
            ValidationResult res = OrderAndPayMBWAY(PayMethod, this.Usertoken + "#" + token + "#" + date.Ticks.ToString() + "#" + orderDate + "#" + this.MBWayPhone, this.OrderDateTime);
            if (res == ValidationResult.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            return res;
        }

        /// <summary>
        /// The phone becomes the OrderAndPay token. With no orderTime given, the current time is
        /// used, so the 15-minute default in OrderAndPay does not apply.
        /// </summary>
        public ValidationResult OrderAndPayMBWAY(PaymentMethodStore payMethod, string phone, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;
            PayMethod = payMethod;

            string FinalPhoneNumber = phone;
            // For the MBWAY_DPG method type, "#servertoserver#" is appended to the phone token.
            if (payMethod.MethodType == PaymentMethodStore.PayMethodType.MBWAY_DPG)
            {
                FinalPhoneNumber += "#servertoserver#";
            }

            ValidationResult res = OrderAndPay(orderTime == null ? DateTime.Now : orderTime, FinalPhoneNumber, IsClientUser: IsClientUser, workstation: workstation);            
            if (res != ValidationResult.OK)
                return res;

            if (GetPaymentConfirmation() == PaymentResult.success)
            {
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Orders the cart and waits for payment confirmation. Any exception, including one from
        /// the confirmation step, is returned as PaymentFailed.
        /// </summary>
        public ValidationResult GetAlticePayQRCODE(PaymentMethodStore payMethod, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            try
            {
                StatusCart = StatusCartEnum.WaitingForPayment;
                PayMethod = payMethod;
                // IsClientUser is sent as false here, so the minimum-purchase check in OrderAndPay
                // is skipped.
                ValidationResult res = OrderAndPay(orderTime == null ? DateTime.Now : orderTime, null, null, false, workstation);
                if (res != ValidationResult.OK)
                    return res;

                if (GetPaymentConfirmation() == PaymentResult.success)
                {
                    StatusCart = StatusCartEnum.PaymentOK;
                    return ValidationResult.OK;
                }
                return ValidationResult.PaymentFailed;
            }
            catch (Exception)
            {
                return ValidationResult.PaymentFailed;                
            }
        }

        /// <summary>
        /// Starts an Altice Pay order and returns the Callback from the server's response. It
        /// returns null when a positive MinimumValueForPurchases is above Total.
        /// </summary>
        public string OrderAndPayAlticePay(PaymentMethodStore payMethod, CreditCard card, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null, long? clientID = null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;

            if ((payMethod.MinimumValueForPurchases > 0) && (payMethod.MinimumValueForPurchases > Total))
                return null;

            PayMethod = payMethod;
            // The card's CustomerId is the token. The ValidationResult is not inspected, so after
            // a failure Callback holds whatever value it had before.
            ValidationResult res = OrderAndPay(orderTime == null ? DateTime.Now : orderTime, card.CustomerId, clientID, IsClientUser, workstation);

            return Callback;
        }

        /// <summary>
        /// Second step of the Altice Pay flow: it only waits for confirmation and leaves StatusCart
        /// at WaitingForPayment even on success.
        /// </summary>
        public ValidationResult OrderAndPayAlticePay()
        {
            StatusCart = StatusCartEnum.WaitingForPayment;

            if (GetPaymentConfirmation() == PaymentResult.success)
            {
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// PayPal: the token comes from the caller and no confirmation is polled, so an accepted
        /// order is PaymentOK at once.
        /// </summary>
        public ValidationResult OrderAndPayPayPal(PaymentMethodStore payMethod, string token, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;

            PayMethod = payMethod;
            ValidationResult res = OrderAndPay(orderTime == null ? DateTime.Now : orderTime, token, null, IsClientUser, workstation);
            if (res != ValidationResult.OK)
                return res;

            StatusCart = StatusCartEnum.PaymentOK;
            return ValidationResult.OK;
        }

        /// <summary>
        /// 360City: the phone is sent as the token, and the result waits on GetPaymentConfirmation.
        /// </summary>
        public ValidationResult OrderAndPay360City(PaymentMethodStore payMethod, string phone, DateTime? orderTime = null)
        {
            StatusCart = StatusCartEnum.WaitingForPayment;
            PayMethod = payMethod;

            ValidationResult res = OrderAndPay(orderTime == null ? DateTime.Now : orderTime, phone);
            if (res != ValidationResult.OK)
                return res;

            if (GetPaymentConfirmation() == PaymentResult.success)
            {
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Turns the mobile payment's status into StatusCart, raises PaymentCompleted, and places
        /// the order only when the payment was OK.
        /// </summary>
        ValidationResult ProcessPayment(DateTime? orderTime)
        {
            if (mobilePayment.PaymentStatus == MobilePayment.PaymentStatusEnum.OK)
            {
                StatusCart = StatusCartEnum.PaymentOK;
            }
            else
            {
                StatusCart = StatusCartEnum.PaymentNotOK;
            }

            if(PaymentCompleted != null)
                OnPaymentCompleted(null);

            if (mobilePayment.PaymentStatus == MobilePayment.PaymentStatusEnum.OK)
            {
                // When TransactionId is already set, this call goes straight to SendPaymentOnly
                // instead of sending the full order again.
                return OrderAndPay(orderTime);
            }
            return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Sends the payment for an order the server already holds. It rebuilds the JSON from the
        /// values OrderAndPay stored on the cart.
        /// </summary>
        ValidationResult SendPaymentOnly(string token = null)
        {
            try
            {
                var httpContent = new StringContent(GetJson(true, OrderDateTime, token, ClientID, IsClientUser, Workstation), Encoding.UTF8, "application/json");
                string result = manager.http.postRestResponse(@"api/transaction/pay", httpContent, false);
                ParseOrderResponse(result);
            }
            catch (HTTPException ex)
            {
                // Only a BadRequest whose body parses as JSON with ErrorCode 210 or 143 is treated
                // as already paid. Any other failure, including a parse error, is reported as
                // StoreCommunicationFailure.
                if (ex.Code == HttpStatusCode.BadRequest)
                {
                    try
                    {
                        JObject json = JObject.Parse(ex.MessageException);
                        var errorCode = (int)json["ErrorCode"];
                        if (errorCode == 210 || errorCode==143) //COFI-Proccessing transaction / COFI-Invalid PIN
                        {
                            JObject errorObject = (JObject)json["ErrorObject"];
                            // ShortTransactionId is taken from the error's ErrorObject so the
                            // caller can still refer to the transaction.
                            this.ShortTransactionId = (string)errorObject["ShortTransactionId"];
                            return ValidationResult.TransactionAlreadyPaid;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                return ValidationResult.StoreCommunicationFailure;
            }
            catch (Exception)
            {
                return ValidationResult.StoreCommunicationFailure;
            }
            return ValidationResult.OK;

        }

        /// <summary>
        /// Copies the order reply into the cart. TransactionId set here is what sends later
        /// OrderAndPay calls to SendPaymentOnly.
        /// </summary>
        private void ParseOrderResponse(string response)
        {
            var res = Manager.ParseOrderResponse(response);
            this.Callback = res.Callback;
            this.TransactionId = res.TransactionID;
            this.ExternalAccumulator = res.ExternalAccumulator;
            this.ShortTransactionId = res.ShortTransactionID;
            this.CurrentPaymentId = res.TransactionPaymentID;
            this.ResponseToken = res.Token;
            this.LoyaltyToken = res.LoyaltyToken;

            // Only dine-in orders from a scanned QR code (QRCode not blank) update the saved
            // process id and accumulator token.
            if (this.DeliveryType == DeliveryTypeEnum.DeliverHere && !string.IsNullOrWhiteSpace(this.manager.QRCode))
            {
                long newID = res.WinRestProcessID ?? 0;
                // A null WinRestProcessID becomes 0. The id is saved when the stored accumulator
                // token differs from the QR code or the new id is positive, so a 0 is saved only
                // on a token mismatch.
                if (this.manager.GetAccumulatorToken() != manager.QRCode || newID > 0)
                    this.manager.SaveWinRestProcessID(newID);
                // The accumulator token is always cleared afterwards, so the next reply for this
                // QR code compares against null.
                this.manager.SaveAccumulatorToken(null);
            }

        }

        /// <summary>
        /// Checks the cart, then sends it as an order with payment, or as a table reservation.
        /// Server errors are mapped to ValidationResult values. Every payment entry point in this
        /// class goes through here.
        /// </summary>
        public ValidationResult OrderAndPay(DateTime? orderTime, string token = null, long? clientID = null, bool IsClientUser = true, int? workstation = null, string clientNameAlias = null)
        {
            // An empty delivery cart is rejected before anything is stored on the cart or sent.
            if (Lines.Count == 0 && CartType == CartTypeEnum.Delivery)
                return ValidationResult.InvalidProducts;
 
            // A null time, or one before 2000 such as default(DateTime), becomes now plus 15
            // minutes.
            if (orderTime == null || orderTime.Value.Year < 2000)
                orderTime = DateTime.Now.AddMinutes(15);

            // These values are stored on the cart so SendPaymentOnly can rebuild the same JSON
            // later.
            OrderDateTime = orderTime;
            Workstation = workstation;
            ClientID = clientID;
            this.IsClientUser = IsClientUser;

   
            if (!Store.isOpenOnDate(orderTime.Value) )
                return ValidationResult.ErrorReservationBusinessHour;

            if (IsClientUser && PayMethod != null)
            {
                // For example, with a minimum of 10 and TotalParsed of 8.5 on a delivery cart,
                // MinimumValueError is returned. Non-client users skip this check.
                if (PayMethod.MinimumValueForPurchases > 0 && PayMethod.MinimumValueForPurchases > this.TotalParsed && (CartType == CartTypeEnum.Delivery))
                {
                    return ValidationResult.MinimumValueError;
                }
            }
            
            // A positive TransactionId means the order was already sent, so only the payment is
            // posted.
            if (TransactionId != null && TransactionId.Value > 0)
            {
                return SendPaymentOnly(token);
            }

            try
            {
                if (IsClientUser == false && DeliveryType == DeliveryTypeEnum.Delivery)
                {
                    // An address with AddressID 0 is first registered as a new client of the
                    // store. Its ids are written back so the JSON refers to that client.
                    if (delivery != null && delivery.Address != null && delivery.Address.AddressID == 0)
                    {
                        var newClient = manager.CreateClientForStore(this.StoreId, delivery.ClientName,
                           delivery.ClientEmailAddress, delivery.ClientPhoneNumber, this.ClientTaxNumber,
                           delivery.Address.Street, delivery.Address.ZipCode, delivery.Address.ZipCodeCity);
                        
                        // A null AddressID is stored as 0, so a later call would try to create the
                        // client again.
                        delivery.Address.AddressID = newClient.AddressID.GetValueOrDefault();
                        delivery.Address.EntityID = newClient.EntityID;
                        this.ClientID = newClient.ClientID;
                    }
                }
                
                string json = GetJson(true, orderTime, token, ClientID, IsClientUser, workstation);
                string result = "";
                // Dine-in, delivery, take-away and restaurant carts are posted to orderandpay.
                // Table reservations go through Reservation.NewReservation with the same JSON. Any
                // other delivery type sends nothing and returns OK.
                if (DeliveryType == DeliveryTypeEnum.DeliverHere || DeliveryType == DeliveryTypeEnum.Delivery || DeliveryType == DeliveryTypeEnum.TakeAway || DeliveryType == DeliveryTypeEnum.Restaurant || (DeliveryType == DeliveryTypeEnum.DeliverHere && Resources.Count > 0))
                {
                    var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                    result = manager.http.postRestResponse("api/transaction/orderandpay", httpContent, false);
                    ParseOrderResponse(result);
                }
                else if (DeliveryType == DeliveryTypeEnum.TableReservation && reservation != null)
                {
                    StoreObject store = manager.GetStore(this.StoreId, false);

                    Reservation.ReservationResult res = Reservation.NewReservation(manager, store, reservation.Name, reservation.Date, reservation.People, reservation.Notes, json, true, out long reservationID, out string confirmation, out long orderID, null, out result);

                    // The reply is parsed before the reservation result is checked, so transaction
                    // ids are stored even when the reservation fails.
                    ParseOrderResponse(result);
                    if (res != Reservation.ReservationResult.OK)
                    {
                        // Only the business-hour and reservations-not-allowed results are mapped;
                        // any other non-OK reservation result falls through to OK.
                        switch (res)
                        {
                            case Reservation.ReservationResult.ErrorStoreBusinessHour:
                                return ValidationResult.ErrorReservationBusinessHour;
                            case Reservation.ReservationResult.ErrorStoreAllowReservations:
                                return ValidationResult.ErrorReservation;
                            default:
                                break;
                        }
                    }
                }


                return ValidationResult.OK;
            }
            catch (HTTPException ex)
            {
                // Only BadRequest bodies carry an ErrorCode. Any code not matched below, or a body
                // that fails to parse, ends as StoreCommunicationFailure.
                if ((ex.Code == HttpStatusCode.BadRequest))
                {
                    try
                    {
                        //COFI-Invalid MB Way alias / COFI-Operation declined by the user / //COFI-Mobile payment declined by the issuer / COFI-The payment time limit has been exceeded / COFI-Invalid security certificate
                        JObject json = JObject.Parse(ex.MessageException);
                        var errorCode = (int)json["ErrorCode"];

                        // Codes from 1421102 to 1421125 are MB Way refusals: 1421113 maps to alias
                        // unknown, and every other code in the range to operation declined.
                        if (errorCode >= 1421102 && errorCode <= 1421125)
                        { 
                            if (errorCode == 1421113) //NotExistsUser
                            {
                                return ValidationResult.PaymentFailedMBWAYAliasUnknown;
                            }
                            
                            return ValidationResult.PaymentFailedMBWAYOperationDeclined;
                        }

                        switch (errorCode)
                        {
                            case 14221: //Invalid PT cpf
                            case 14231: //Invalid BR cpf
                            case 142: //COFI-Mobile GMCC paument transaction request
                                return ValidationResult.PaymentFailed;
                            default:
                                break;
                        }

                        if (errorCode == 241) //COFI-The QR -Code submited is invalid
                        {
                            return ValidationResult.InvalidQRCode;
                        }
                        
                        if (errorCode == 243) // 243: COFI-The user exceds the limit of requests per hour/day
                        {
                            return ValidationResult.MaxRerquests;
                        }
 
                        if (errorCode == 244) // 244: COFI-The product is not available for sale
                        {
                            return ValidationResult.ProductNotAvailable;
                        }
                    }
                    catch
                    {
                    }
                }
                return ValidationResult.StoreCommunicationFailure;
            }
            catch (Exception)
            {
                return ValidationResult.StoreCommunicationFailure;
            }
        }

        /// <summary>
        /// Places the order without payment, using GetJson with its first argument false and
        /// posting to api/transaction/order. Unlike OrderAndPay, it does not store the time, client
        /// or workstation on the cart.
        /// </summary>
        public ValidationResult Order(DateTime? orderTime = null, long? clientID = null, bool IsClientUser = true, int? workstation = null)
        {
            if (Lines.Count == 0 && CartType == CartTypeEnum.Delivery)
            {
                return ValidationResult.InvalidProducts;
            }
            
            if (orderTime == null || orderTime.Value.Year < 2000)
                orderTime = DateTime.Now.AddMinutes(15);

 

            // Business hours are checked only for delivery carts here, while OrderAndPay checks
            // them for every cart.
            if (CartType == CartTypeEnum.Delivery)
            {
                if (!Store.isOpenOnDate(orderTime.Value))
                    return ValidationResult.ErrorReservationBusinessHour;
            }
            string json = GetJson(false, orderTime, null, clientID, IsClientUser, workstation);

            // Of the HTTP errors, only a BadRequest with ErrorCode 241 is mapped to its own
            // result; anything else becomes StoreCommunicationFailure. Non-HTTP exceptions are not
            // caught in this method.
            if (DeliveryType == DeliveryTypeEnum.Delivery || DeliveryType == DeliveryTypeEnum.TakeAway || DeliveryType == DeliveryTypeEnum.DeliverHere || DeliveryType == DeliveryTypeEnum.Restaurant || (DeliveryType == DeliveryTypeEnum.DeliverHere && Resources.Count > 0))
            {
                try
                {
                    var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                    string result = manager.http.postRestResponse("api/transaction/order", httpContent, false);
                    ParseOrderResponse(result);
                }
                catch (HTTPException ex)
                {
                    try
                    {
                        if (ex.Code == HttpStatusCode.BadRequest)
                        {
                            JObject errorJson = JObject.Parse(ex.MessageException);
                            var errorCode = (int)errorJson["ErrorCode"];
                            if (errorCode == 241) //COFI-The QR -Code submited is invalid
                            {
                                return ValidationResult.InvalidQRCode;
                            }
                        }
                    }
                    catch
                    {
                    }
                    
                    return ValidationResult.StoreCommunicationFailure;
                }
            }

            if (DeliveryType == DeliveryTypeEnum.TableReservation && reservation != null)
            {
                StoreObject store = manager.GetStore(this.StoreId, false);

                // The reservation's result and out values are not inspected, so this branch always
                // goes on to return OK.
                Reservation.NewReservation(manager, store, reservation.Name, reservation.Date, reservation.People, reservation.Notes, json, false, out long reservationID, out string confirmation, out long orderID, null, out string reservationResponse);
            }
            return ValidationResult.OK;
        }
    }
}
