/*
 * Builds the order JSON that the server receives, and uses it and the cart's identifiers to call
 * payment, cancellation and loyalty endpoints through manager.http. It also resets loyalty and
 * order state, and adds fee and bag product lines. GetJson reads the cart fields that the loyalty
 * setters fill: SetLoyaltyCard first clears the earlier loyalty state and then sends the order
 * JSON to check the card. TransactionId, ResponseToken, CurrentPaymentId, LoyaltyToken and ID hold
 * what later calls send back to the server. Lines added by CheckForAutoproducts are flagged
 * DeliveryTax, so the next call can remove them before adding fee lines again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RestaurantApp.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        /// <summary>
        /// Builds the order JSON by hand as one object whose last member is the products or the
        /// resources array, when the cart has either; the brackets are closed after the loops. The
        /// payment flag adds PaymentCode and the card token; a null orderTime means fifteen minutes
        /// from now.
        /// </summary>
        private string GetJson(bool payment, DateTime? orderTime, string token, long? clientID, bool IsClientUser, int? workstation = null)
        {
            string ret = "";
            // With no order time the order is dated fifteen minutes after the moment of the call,
            // for example 12:00 gives 12:15.
            if (orderTime == null) orderTime = DateTime.Now.AddMinutes(15);
            // Seed for ingredient line IDs. It is raised before each use and never reset between
            // products, so every ingredient in the cart gets a distinct offset.
            int uid = 10000;

            ret += "{";
            ret += "\"StoreId\":" + StoreId.ToString() + ",";
            // The zzz specifier appends the local UTC offset, so a value looks like
            // 2024-05-01T12:15:00+01:00 and carries its time zone.
            ret += "\"Date\": \"" + orderTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\",";
            ret += "\"DeliveryType\":" + ((int)DeliveryType).ToString() + ",";
            // bool.ToString gives "True" or "False", and here it is written as a quoted JSON
            // string rather than as a JSON boolean.
            ret += "\"IsClientUser\":\"" + IsClientUser.ToString() + "\",";
            // The cart's Guid goes out as LocalAppId. Clean and CleanLoyaltyAndPendingPayment
            // replace it, so each new order gets a new value.
            ret += "\"LocalAppId\":\"" + ID.ToString() + "\",";

            // After Clean, TransactionId is 0 rather than null, so this member is still written
            // with the value 0.
            if (TransactionId != null)
                ret += "\"TransactionId\":" + TransactionId.ToString() + ",";

            if (LoyaltyCard != null)
                ret += "\"LoyaltyCard\":" + ToJsonString(LoyaltyCard) + ",";

            if (LoyaltyToken != null)
                ret += "\"LoyaltyToken\":" + ToJsonString(LoyaltyToken) + ",";

            if (LoyaltyPromotionCode != null)
                ret += "\"LoyaltyPromotionCode\":" + ToJsonString(LoyaltyPromotionCode) + ",";

            // Formatting with "0.00" and then replacing a comma gives a point decimal separator
            // under any culture, for example 12.5 becomes "12.50" even where the culture would
            // write "12,50".
            if (LoyaltyValueToRebate != null)
                ret += "\"LoyaltyValueToRebate\":" + LoyaltyValueToRebate.Value.ToString("0.00").Replace(",", ".") + ",";

            // The vouchers go out as one JSON string of comma-joined values, not as a JSON array.
            if (LoyaltyVouchersToRebateArray != null && LoyaltyVouchersToRebateArray.Count > 0)
                ret += "\"LoyaltyVouchersToRebate\":" + ToJsonString(string.Join(",", LoyaltyVouchersToRebateArray)) + ",";

            if (LoyaltyPrizesToRebate != null && LoyaltyPrizesToRebate.Count > 0)
                ret += "\"LoyaltyPrizesToRebate\":" + ToJsonString(string.Join(",", LoyaltyPrizesToRebate)) + ",";

            if (LoyaltyExtraInfo != null)
                ret += "\"LoyaltyExtraInfo\":" + ToJsonString(LoyaltyExtraInfo) + ",";

            if (DiscountLoyalty > 0)
                ret += "\"DiscountLoyalty\":" + DiscountLoyalty.ToString("0.00").Replace(",", ".") + ",";

            // A null gateway counts as 0, so the member is sent only for a positive gateway
            // number.
            if ((LoyaltySistemGateway ?? 0) > 0)
                ret += "\"LoyaltyGateWay\":" + (LoyaltySistemGateway ?? 0) + ",";

            if (workstation.HasValue) ret += "\"Workstation\":" + workstation + ",";
            if (manager.DeviceUID != null) ret += "\"DeviceUID\":" + ToJsonString(manager.DeviceUID) + ",";
            if (clientID.HasValue) ret += "\"ClientID\":" + clientID.ToString() + ",";
            
            // For DeliverHere, the same QR code value is sent both as AccumulatorToken and as
            // ExternalCode.
            if (DeliveryType == DeliveryTypeEnum.DeliverHere && !String.IsNullOrWhiteSpace(manager.QRCode))
            {
                ret += "\"AccumulatorToken\":" + ToJsonString(manager.QRCode) + ",";
                ret += "\"ExternalCode\":" + ToJsonString(manager.QRCode) + ",";
            }
            if (PhoneNumberForNotification != null)
                ret += "\"PhoneNumberForNotification\":" + ToJsonString(PhoneNumberForNotification) + ",";

            if (WinRestRequest != null)
                ret += "\"WinRestRequest\":" + ToJsonString(WinRestRequest) + ",";

            if (WinrestAccumulator != null)
                ret += "\"WinrestAccumulator\":" + ToJsonString(WinrestAccumulator) + ",";

            // KioskRegister is always written, as a JSON boolean.
            if (IsKiosk)
                ret += "\"KioskRegister\":true,";
            else
                ret += "\"KioskRegister\":false,";

            // PaymentCode and Token are added only for payment requests. A cart without a payment
            // method sends PaymentCode 0.
            if (payment)
            {
                if (PayMethod != null)
                    ret += "\"PaymentCode\":" + PayMethod.MethodTypeId.ToString() + ",";
                else
                    ret += "\"PaymentCode\":0,";

                if (token != null) ret += "\"Token\":" + ToJsonString(token) + ",";
            }

            //Invoice Info
            if (ClientTaxNumber != null) ret += "\"InvoiceTaxNumber\":" + ToJsonString(ClientTaxNumber) + ",";
            if (clientName != null) ret += "\"InvoiceName\":" + ToJsonString(clientName) + ",";
            if (clientAddress != null) ret += "\"InvoiceAddress\":" + ToJsonString(clientAddress) + ",";

            //Delivery
            if (DeliveryType == DeliveryTypeEnum.Delivery)
            {
                // default here is a null long?, so a null delivery or address sends no id.
                if (delivery?.Address?.AddressID != default)
                    ret += "\"DeliveryAddressId\":" + delivery.Address.AddressID.ToString() + ",";
                if (delivery?.DeliveryProviderID != null)
                    ret += "\"DeliveryProviderID\":" + delivery?.DeliveryProviderID.ToString() + ",";
                if (delivery?.Date != null)
                    ret += "\"DeliveryDate\":\"" + delivery?.Date.Value.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\",";
                if (delivery?.DeliverySlotTypeId != null)
                    ret += "\"DeliverySlotTypeId\":" + delivery.DeliverySlotTypeId.ToString() + ",";
            }

            if (ClientExtraInfo != null) ret += "\"InvoiceExtraInfo\":" + ToJsonString(ClientExtraInfo) + ",";

            // ProcessID is concatenated unquoted, so it appears in the JSON as a bare number.
            if (ProcessID != null) ret += "\"ProcessID\":" + ProcessID + ",";

            if (!string.IsNullOrEmpty(ClientNameAlias))
                ret += "\"ClientNameAlias\":" + ToJsonString(ClientNameAlias) + ",";

            if (CTTOnline != null) ret += string.Format("\"CTTOnline\":{0},", ToJsonString(CTTOnline));
           
            // Collects one product's ingredient objects. It is emptied after each product that had
            // any.
            string ingredients = "";

            //Products
            if (Lines != null && Lines.Count > 0)
            {
                // The order's CreationDate is the earliest CreationDate among the lines.
                DateTime producttimestamp = Lines.Min(x => x.CreationDate);
                // A year before 2000, such as an unset DateTime.MinValue, is replaced by the
                // current time.
                if (producttimestamp.Year < 2000) producttimestamp = DateTime.Now;

                ret += "\"CreationDate\": \"" + producttimestamp.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\",";
                ret += "\"Products\":[";
                
                foreach (var item in Lines)
                {
                    ret += "{\"ProductId\":" + item.Product.product.ProductID.ToString() + ",";
                    ret += "\"ID\":" + item.Id.ToString() + ",";

                    // Each product object is opened here and left open. Later fields append
                    // "name:value," pairs to it.
                    if (item.PVPvalue != null) ret += "\"PVPvalue\":" + item.PVPvalue.Value.ToString("0.00").Replace(",", ".") + ",";
                    // When the store uses WinRest integration, the line Value is left out of the
                    // JSON.
                    if (Store.store.WinRestIntegration == false) ret += "\"Value\":" + item.Total.ToString("0.00").Replace(",", ".") + ",";
                    if (item.ParentId.HasValue) ret += "\"ParentID\":" + item.ParentId.ToString() + ",";
                    if (!string.IsNullOrEmpty(item.Observations)) ret += "\"Observations\":" + ToJsonString(item.Observations) + ",";
                    

                    // Quantity is written without a trailing comma, so it is the last scalar
                    // member. The ingredients array, when there is one, starts with its own
                    // leading comma.
                    ret += "\"Quantity\":" + item.Quantity.ToString("0");
                    if (item.ProductIngredients != null && item.ProductIngredients.Count > 0)
                    {
                        // Ingredients go out sorted by IngredientType. Ingredients with a quantity
                        // of zero or less are skipped.
                        foreach (var ingredient in item.ProductIngredients.OrderBy(o=>o.IngredientType))
                        {
                            if (ingredient.quantity > 0)
                            {
                                ingredients += "{\"ProductId\":" + ingredient.ProductIngredientID.ToString() + ",";
                                // The ingredient ID is the parent line ID plus the running uid.
                                // For example, line Id 3 with two ingredients gives 10004 and
                                // 10005. A following line Id 4 then gets 4 + 10003 = 10007.
                                ingredients += "\"ID\":" + (item.Id + (++uid)).ToString() + ",";
                                ingredients += "\"Quantity\":" + ingredient.quantity.ToString() + "},";
                            }
                        }
                    }

                    // When the product has ingredients, the array is appended and the product
                    // object is closed in one step. Otherwise only the closing brace is written.
                    if (ingredients.Length > 0)
                    {
                        ret += ",\"Ingredients\":[";
                        ret += ingredients.TrimEnd(',') + "]},";
                        ingredients = "";
                    }
                    else
                    {
                        ret += "},";
                    }
                }
            }

            if (Resources != null && Resources.Count > 0)
            {
                // The products array, when there is one, is closed first.
                if (Lines?.Count > 0) ret = ret.TrimEnd(',') + "],";
                // The resources array stays open, because the final closing step after the loops
                // adds its closing bracket.
                ret += "\"Resources\":[";
                foreach (var res in Resources)
                {
                    ret += "{\"ResourceMatrixID\":" + res.ResourceMatrixID.ToString() + ",";
                    ret += "\"ResourcePeriodID\":" + res.ResourcePeriodID.ToString() + ",";
                    // StartDate and EndDate carry only the date, with no time or offset.
                    ret += "\"StartDate\": \"" + res.StartingTime.ToString("yyyy-MM-dd") + "\",";
                    ret += "\"EndDate\":\"" + res.EndingTime.ToString("yyyy-MM-dd") + "\",";
                    ret += "\"Discount\":" + res.Discount.ToString("0.00").Replace(",", ".") + ",";
                    // Discount ends with a comma. The Extras array either follows it, or the else
                    // branch trims the comma so that the resource object closes cleanly.
                    if (res.Extras != null && res.Extras.Count > 0)
                    {
                        ret += "\"Extras\":[";
                        foreach (var ext in res.Extras)
                        {
                            ret += "{\"ResourceTypeId\":" + ext.Resource.ResourceTypeExtraID.ToString() + ",";
                            ret += "\"Quantity\":" + ext.Quantity.ToString() + "},";
                        }
                        // Removes the comma after the last extra before the extras array is
                        // closed.
                        if (ret.EndsWith(",")) ret = ret.Substring(0, ret.Length - 1);
                        ret += "]";
                    }
                    else
                    {
                        ret = ret.Substring(0, ret.Length - 1);
                    }
                    ret += "},";
                }

            }
            // Drops the trailing comma left by the last product, resource or scalar field and then
            // closes the last array, if one was opened, and the root object.
            if (ret.EndsWith(",")) ret = ret.Substring(0, ret.Length - 1);
            ret += Lines?.Count > 0 || Resources?.Count > 0 ? "]}" : "}";
            return ret;
        }

        /// <summary>
        /// The conditional has type string, so any value is converted with ToString and then quoted
        /// and escaped by JsonConvert.ToString as a JSON string literal.
        /// </summary>
        private static string ToJsonString(object value)
        {
            return JsonConvert.ToString(value == null ? null : value.ToString());
        }

        // Cancel pending payment
        public bool CancelPendingPayment()
        {
            // Waits for a TransactionId, blocking the calling thread. At most five one-second
            // delays run; when the counter reaches 5 with the ID still null, the method returns
            // false.
            int waitCounter = 0;
            while (TransactionId == null)
            {
                if (waitCounter == 5)
                    return false;

                Task.Delay(1000).Wait();
                waitCounter++;
            }

            if (TransactionId == null) return false;

            // The cancel request sends this transaction ID together with CurrentPaymentId. Only a
            // thrown exception makes the method return false; whatever the server answers is not
            // examined.
            var transactionId = TransactionId.Value;

            try
            {
                var result = manager.http.postRestResponse("api/payment/cancel?transactionId=" + transactionId.ToString() + "&transactionPaymentId=" + CurrentPaymentId.ToString(), null, false);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the server whether the MB payment identified by ResponseToken and CurrentPaymentId
        /// has been paid, and stores the ShortTransactionId that the server returns.
        /// </summary>
        public bool ConfirmMBPayment(long processID)
        {
            try
            {
                // The status is PaymentOK only when the server answers the payment paid; a payment
                // not paid, or a call or parse that fails, leaves it PaymentNotOK.
                StatusCart = StatusCartEnum.PaymentNotOK;
                var jsonResultStr = manager.http.postRestResponse("api/transaction/payment/mbconfirmation?identifier=" + ResponseToken + "&transactionPaymentId=" + CurrentPaymentId.ToString() + "&processID=" + processID.ToString(), null, false);
                var result = JObject.Parse(jsonResultStr);

                // A missing or non-boolean Paid member throws here. The catch block then returns
                // false, and the status stays PaymentNotOK.
                var paid = (bool)result["Paid"];
                var latestResultCode = result["LatestResultCode"].ToString();
                ShortTransactionId = result["ShortTransactionId"].ToString();

                if (paid)
                    StatusCart = StatusCartEnum.PaymentOK;
                return paid;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does the same check for kiosk payments, but reads a typed PaymentStatusResponse and
        /// takes the TransactionId from it.
        /// </summary>
        public bool ConfirmKioskPayment(long processID)
        {
            try
            {
                // The status is PaymentOK only when the server answers the payment paid, the same as
                // the MB confirmation.
                StatusCart = StatusCartEnum.PaymentNotOK;
                var jsonResultStr = manager.http.postRestResponse("api/transaction/payment/KioskConfirmation?identifier=" + ResponseToken + "&transactionPaymentId=" + CurrentPaymentId.ToString() + "&processID=" + processID.ToString(), null, false);
                var result = Utils.Deserialize<PaymentStatusResponse>(jsonResultStr);

                // TransactionId is overwritten from the response whether or not the payment was
                // paid.
                TransactionId = result.TransactionId;

                if (result.Paid)
                    StatusCart = StatusCartEnum.PaymentOK;
                return result.Paid;
            }
            catch
            {
                return false;
            }
        }

        public void setPaymentInfo(DateTime date, PaymentMethodStore payMethod, string usertoken, DateTime orderDateTime)
        {
            Date = date;
            OrderDateTime = orderDateTime;
            PayMethod = payMethod;
            Usertoken = usertoken;
        }

        

        /// <summary>
        /// Clears only the loyalty amounts, vouchers, prizes and discounts. The card, the token and
        /// the card information are kept, so the same card can be checked again.
        /// </summary>
        public void ResetLoyalty()
        {
            // Only abort loyalty payment if we haven't completed a order yet
            if ((LoyaltyCard != null || LoyaltyToken != null) && this.StatusCart != StatusCartEnum.PaymentOK)
                AbortLoyalty();

            // These are set after any abort, because AbortLoyalty sends LoyaltyToken and
            // LoyaltyCard, which this method keeps.
            LoyaltyValueToRebate = null;
            LoyaltyVouchersToRebate = null;
            LoyaltyExtraInfo = null;
            LoyaltyPrint = "";
            InvalidVouchers = null;
            Discount = 0;
            DiscountInPercentage = 0;
            DiscountLoyalty = 0;
            DiscountValue = 0;
            LoyaltyPrizesToRebate = null;
        }

        /// <summary>
        /// Clears the card, the token and all loyalty-linked discounts. Unlike ResetLoyalty, it
        /// aborts on the server only when both a card and a token are set and the order is not
        /// paid.
        /// </summary>
        public void CleanLoyalty()
        {
            if (LoyaltyCard != null && this.StatusCart != StatusCartEnum.PaymentOK && LoyaltyToken != null)
                AbortLoyalty();

            // The abort above reads LoyaltyCard and LoyaltyToken, so they can be cleared only
            // after it.
            LoyaltyCard = null;
            LoyaltyToken = null;
            LoyaltyValueToRebate = null;
            LoyaltyVouchersToRebate = null;
            LoyaltyExtraInfo = null;
            LoyaltyPrint = "";
            UseLoyaltyTaxNumber = false;
            InvalidVouchers = null;
            ClientLoyaltyCard = null;
            Discount = 0;
            DiscountInPercentage = 0;
            DiscountLoyalty = 0;
            DiscountValue = 0;
            PhoneNumberForNotification = null;
            LoyaltyCardInformation = null;
            LoyaltyPrizesToRebate = null;
            DiscountLoyaltyPaymethod = 0;
            LoyaltyPromotionCode = null;
        }

        /// <summary>
        /// Resets the whole cart for a new order. An unpaid loyalty transaction is aborted first,
        /// while its card and token are still set.
        /// </summary>
        public void Clean()
        {
            if (LoyaltyCard != null && this.StatusCart != StatusCartEnum.PaymentOK && LoyaltyToken != null)
                AbortLoyalty();

            Callback = "";
            // A new Guid makes the next order's LocalAppId differ from the previous one.
            ID = Guid.NewGuid();
            delivery = null;
            reservation = null;
            DeliveryType = DeliveryTypeEnum.Undefined;
            StoreId = 0;
            Lines = new List<CartItem>();
            LinesParsed = new List<CartItem>();
            ResourcesParsed = new List<CartResourceItem>();
            MenuQueue = new List<CurrentMenu>();
            Resources = new List<CartResourceItem>();
            ClientTaxNumber = null;
            clientName = null;
            clientAddress = null;
            ClientExtraInfo = null;
            PayMethod = null;
            StatusCart = StatusCartEnum.InProgress;
            RequestNumber = null;
            this.mobilePayment = null;
            // TransactionId becomes 0, not null. A later CancelPendingPayment therefore does not
            // wait, and GetJson sends this 0.
            TransactionId = 0;
            ShortTransactionId = null;
            ResponseToken = null;
            LineCount = 0;
            ItemsID = 0;
            LoyaltyCard = null;
            LoyaltyToken = null;
            LoyaltyValueToRebate = null;
            LoyaltyVouchersToRebate = null;
            LoyaltyExtraInfo = null;
            LoyaltyPrint = "";
            UseLoyaltyTaxNumber = false;
            InvalidVouchers = null;
            ClientLoyaltyCard = null;
            Discount = 0.0M;
            DiscountInPercentage = 0.0M;
            DiscountLoyalty = 0.0M;
            DiscountValue = 0.0M;
            DiscountLoyaltyPaymethod = 0.0M;
            PhoneNumberForNotification = null;
            LoyaltyCardInformation = null;
            OrderDateTime = null;
            ClientID = null;
            IsClientUser = true;
            Workstation = null;
            LoyaltyPrizesToRebate = null;
            WinRestRequest = null;
            WinrestAccumulator = null;
            ProcessID = null;
            ClientNameAlias = null;
            delivery = null;
            CTTOnline = null;
            PackagingTax = false;
            PaymentAttempts = 0;

            // The Clean change event is raised only after every field has been reset, so handlers
            // see the empty cart.
            OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Clean));
        }

        /// <summary>
        /// Returns the CustomerId values of saved cards, comma-joined, such as "c1,c2". Only cards
        /// whose BankEntity equals the method's ExternalAPIKey and whose Description is empty are
        /// kept. The result is null for a null method, when no card matches, or when any error
        /// occurs.
        /// </summary>
        public string GetCreditCardTokens(PaymentMethodStore payMethod=null)
        {
            try
            {
                if (payMethod != null)
                { 
                    var creditCards = manager.GetCards(payMethod.ExternalAPIKey).Where(query => query.BankEntity == payMethod.ExternalAPIKey && string.IsNullOrEmpty(query.Description)).ToList();
                    if (creditCards != null && creditCards.Count > 0)
                    { 
                        return string.Join(",", creditCards.Select(query => query.CustomerId));
                    }
                    else return null;
                }
                else return null;
            }
            catch
            {
                return null;
            }
        }

        public void SetPhoneNumberForNotification(string phone)
        {
            this.PhoneNumberForNotification = phone;
        }


        /// <summary>
        /// Reads the card code from the loyalty manager's client and blocks on the async overload
        /// until it finishes. It returns null when there is no loyalty manager.
        /// </summary>
        public CardInformation SetLoyaltyCard()
        {
            if (manager.LoyaltyManager == null) return null;
            return SetLoyaltyCard(manager.LoyaltyManager.Client.CodCartao).Result;
        }

        public async Task<CardInformation> SetLoyaltyCard(string codCard, bool save=false)
        {
            // Earlier loyalty amounts and discounts are cleared before the check, so the cart JSON
            // sent next carries none of them.
            ResetLoyalty();
            // Sends the cart without payment data, dated fifteen minutes from now, with no client
            // ID and with IsClientUser false.
            CardInformation result = manager.GetLoyaltyCardStatus(codCard, StoreId, save, GetJson(false, null, null, null, false, null));

            // A response without a token is treated as a failed check: nothing is stored and null
            // is returned.
            if (result != null && result.Token != null)
            { 
                LoyaltyCard = result.CardNumber;
                LoyaltyToken = result.Token;
                LoyaltyExtraInfo = result.ExtraInfo;
                LoyaltyCardInformation = result;
                // The server may answer with a different card number. The code that was typed is
                // kept here as CardNumberOriginal.
                this.LoyaltyCardInformation.CardNumberOriginal = codCard;

                // The card's tax number replaces ClientTaxNumber only when UseLoyaltyTaxNumber is
                // set.
                if (this.UseLoyaltyTaxNumber)
                    ClientTaxNumber = result.TaxNumber;

                return result;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns false when there is no card information or the card has no vouchers.
        /// </summary>
        public bool RebateLoyaltyAllVouchers()
        {
            if (this.LoyaltyCardInformation == null) return false;
            if (this.LoyaltyCardInformation.Vouchers == null || this.LoyaltyCardInformation.Vouchers.Count == 0) return false;

            // Replaces any earlier selection with every voucher ID on the card, comma-joined.
            this.LoyaltyVouchersToRebate = string.Join(",", this.LoyaltyCardInformation.Vouchers.Select(x => x.ID));

            return true;
        }

        public bool RebateLoyaltyAllPrizes()
        {
            if (this.LoyaltyCardInformation == null) return false;
            if (this.LoyaltyCardInformation.Prizes == null || this.LoyaltyCardInformation.Prizes.Count == 0) return false;

            // Replaces the prizes already selected, as RebateLoyaltyAllVouchers does.
            this.LoyaltyPrizesToRebate = new List<string>();

            foreach (var prize in this.LoyaltyCardInformation.Prizes)
            {
                this.LoyaltyPrizesToRebate.Add(prize.Id.ToString());
            }

            return true;
        }

        /// <summary>
        /// Tells the server to abort the loyalty transaction that belongs to this cart's ID, token
        /// and card. Any error is swallowed, so callers go on with their reset.
        /// </summary>
        public void AbortLoyalty()
        {
            try
            {
                string extra = "";
                // loyaltySystem is added to the query only for a positive gateway, matching how
                // GetJson writes LoyaltyGateWay.
                if ((LoyaltySistemGateway ?? 0) > 0)
                    extra = $"&loyaltySystem={LoyaltySistemGateway ?? 0}";

                var resource = $"api/loyalty/AbortTransaction?storeID={storeId}&token={LoyaltyToken}&transactionLocalAppId={ID.ToString()}&loyaltyCard={LoyaltyCard}" + extra;
                manager.http.postRestResponse(resource, null, false);
            }
            catch { }
        }

        /// <summary>
        /// Appends a voucher ID to the comma list, for example "A" followed by "B" gives "A,B".
        /// Duplicates are not checked, and it always returns true.
        /// </summary>
        public bool RebateLoyaltyVoucher(string voucherID)
        {
            if (string.IsNullOrEmpty(LoyaltyVouchersToRebate))
                LoyaltyVouchersToRebate = voucherID;
            else
                LoyaltyVouchersToRebate += "," + voucherID;

            return true;
        }

        /// <summary>
        /// Adds the amount to any earlier rebate, for example 2.50 and then 1.00 gives 3.50. It
        /// always returns true.
        /// </summary>
        public bool RebateLoyaltyMoney(decimal amount)
        {
            if (LoyaltyValueToRebate == null)
                LoyaltyValueToRebate = amount;
            else
                LoyaltyValueToRebate += amount;
            return true;
        }


        // Validates and sents cart but no payment it's processed here
        public ValidationResult ApplyLoyalty(bool isClientUser= true)
        {
            // Delegates entirely to Validate with the given client-user flag.
            return Validate(isClientUser);
        }

        // Validates and sents cart but no payment it's processed here
        public ValidationResult ApplyLoyaltyForMB()
        {
            // Payment JSON dated now, with no card token, no client ID and IsClientUser false.
            string json = GetJson(true, DateTime.Now, null, null, false, null);

            try
            {
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                string result = manager.http.postRestResponse("api/transaction/applyloyalty", content, false);
                // The server's reply is taken as the new loyalty token after every double-quote
                // character is stripped. Any exception gives NOTOK and leaves the token unchanged.
                LoyaltyToken = result.Replace("\"", "");
            }
            catch (Exception)
            {
                return ValidationResult.NOTOK;
            }

            return ValidationResult.OK;
        }

        public void SetPayMethod(PaymentMethodStore payMethod)
        {
            PayMethod = payMethod;
        }

        public async Task<PinResponse> LoyaltyValidatePIN(string pin)
        {
            return await manager.ZalrenoValiatePin(pin, LoyaltyExtraInfo, storeId);
        }

        public async Task<bool> ZalrenoObtainCardValueUseAuthorization(string cellphone, decimal total)
        {
            return await manager.ZalrenoObtainCardValueUseAuthorization(LoyaltyCard, cellphone, storeId, total);
        }

        /// <summary>
        /// Rebuilds the fee lines for the current delivery type. Take-away uses the take-away fees
        /// plus any bag fees. Restaurant uses the restaurant fees. Other delivery types get no fee
        /// lines.
        /// </summary>
        public void CheckForAutoproducts(IEnumerable<long> takeAwayFeeProductIds, IEnumerable<long> restaurantFeeProductIds, IEnumerable<long> bagFeeProductIds = null)
        {
            // Earlier fee lines are removed first, so repeated calls or a changed delivery type
            // never leave extra or stale fees.
            ClearAutoproducts();

            IEnumerable<long> productIds = null;

            switch (DeliveryType)
            {
                case DeliveryTypeEnum.TakeAway:
                    productIds = takeAwayFeeProductIds;
                    if(bagFeeProductIds != null && bagFeeProductIds.Any())
                        productIds = takeAwayFeeProductIds.ToList().Concat(bagFeeProductIds);
                    break;
                case DeliveryTypeEnum.Restaurant:
                    productIds = restaurantFeeProductIds;
                    break;
            }

            // With nothing to add, the method returns after the removal above, and no change event
            // is raised.
            if (productIds == null || !productIds.Any())
                return;

            var products = manager.GetProducts(this.Store, true, false);

            foreach (var productId in productIds)
            {
                // IDs not found among the store's products are skipped.
                var product = products.FirstOrDefault(query => query.product.ProductID == productId);
                if (product == null) continue;

                List<SectionProductObject> productsAllow;
                string levelDescription;

                var item = Add(product, out productsAllow, out levelDescription);
                // The DeliveryTax flag is what lets ClearAutoproducts find and remove this line
                // later. A change event is raised once for each line added.
                item.DeliveryTax = true;

                OnCartChanged(null);
            }
        }

        public void ClearAutoproducts()
        {
            // The matching lines are copied with ToList before removal, because Remove changes
            // Lines and a List cannot be changed while it is being enumerated.
            foreach (var item in Lines.Where(query => query.DeliveryTax).ToList())
            {
                Remove(item, true, false);
            }
        }

        /// <summary>
        /// Drops the loyalty amounts and the pending payment while keeping the products. The new ID
        /// makes the next submission a new order to the server.
        /// </summary>
        public void CleanLoyaltyAndPendingPayment()
        {
            ResetLoyalty();

            PayMethod = null;
            TransactionId = null;
            ShortTransactionId = null;
            Callback = null;
            WinRestRequest = null;

            LinesParsed = new List<CartItem>();
            ResourcesParsed = new List<CartResourceItem>();
            ID = Guid.NewGuid();
        }

        public void CreateLoyaltyTokenForPromos()
        {
            string extra = "";
            if ((LoyaltySistemGateway ?? 0) > 0)
                extra = $"&loyaltySystem={LoyaltySistemGateway ?? 0}";

            var json = manager.http.getRestResponse("api/loyalty/CreateLoyaltyToken?storeID=" + StoreId.ToString() + extra);
            // The response body is a JSON string literal, and deserializing it yields the bare
            // token without its quotes.
            this.LoyaltyToken = JsonConvert.DeserializeObject<string>(json);
        }

        /// <summary>
        /// Adds one line for each bag product found in the store. Clear first removes the earlier
        /// lines of that product.
        /// </summary>
        public void CheckProductBag(List<long> bagFeeProductIds, bool Clear = false)
        {
            bool Change = false;

            // With Clear set, one more change event is raised at the end, even when no bag line
            // was added.
            if (Clear) Change = true;
            if (bagFeeProductIds != null && bagFeeProductIds.Any())
            {
                var products = manager.GetProducts(this.Store, true, false);

                foreach (var productId in bagFeeProductIds)
                {
                    var product = products.FirstOrDefault(query => query.product.ProductID == productId);
                    if (product == null) continue;

                    // With Clear, the bag's earlier lines are removed first. Unlike
                    // CheckForAutoproducts, bag lines added here are not marked as fee products,
                    // so ClearAutoproducts does not remove them.
                    if (Clear) CleanProduct(productId);
                    Add(product, out _, out _);

                    OnCartChanged(null);
                }
            }
            if (Change) OnCartChanged(null);
        }

        /// <summary>
        /// Returns true as soon as any cart line has one of the bag product IDs. An empty list
        /// gives false.
        /// </summary>
        public bool CheckIfCartHasBag(List<long> bagFeeProductIds)
        {
            if (bagFeeProductIds.Any())
            {
                foreach (var productId in bagFeeProductIds)
                {
                    if (Lines.FirstOrDefault(query => query.ProductId == productId) != null)
                        return true;
                }
            }
            return false;
        }

    }  // end class Cart

}
