/*
 * Switches the cart between fulfilment modes, keeps fee lines in step with that choice, and checks
 * the cart first locally and then against the server. Each mode setter clears the earlier delivery
 * and reservation before setting DeliveryType, and most of them also drop the manager's QR code.
 * Validate and ValidateWithLoyalty run PreValidate, post the cart JSON and pass a successful
 * response through setParssedLines into LinesParsed and the discount and loyalty fields, then
 * finish with ValidateParssed. HTTP error bodies are mapped through their ErrorCode to
 * ValidationResult values. ApplyLinesParssed later copies the server's unit prices onto the cart
 * lines by Id.
 */
using PCLStorage;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json.Linq;

namespace RestaurantApp
{
    public partial class Cart : Model.GenericObject
    {
        #region Delievry and Delivery type&&Reservation

        /// <summary>
        /// Clears delivery and reservation so that only the take-away mode remains, and drops the
        /// QR code.
        /// </summary>
        public void SetTakAway()
        {
            delivery = null;
            reservation = null;
            DeliveryType = DeliveryTypeEnum.TakeAway;
            manager.QRCode = null;
        }

        /// <summary>
        /// Unlike the other mode setters, this keeps manager.QRCode, which PreValidate demands for
        /// DeliverHere product carts when the store requires one.
        /// </summary>
        public void SetDeliverHere()
        {
            delivery = null;
            reservation = null;
            DeliveryType = DeliveryTypeEnum.DeliverHere;
        }

        public void SetRestaurant()
        {
            delivery = null;
            reservation = null;
            DeliveryType = DeliveryTypeEnum.Restaurant;
            manager.QRCode = null;
        }

        /// <summary>
        /// Replaces any reservation and earlier delivery with a new CartDelivery. The parameter
        /// named AddressId receives the Address object itself.
        /// </summary>
        public void SetDelivery(Model.Address AddressId, DateTime date, string Notes)
        {
            reservation = null;
            delivery = new CartDelivery { Address = AddressId, Date = date, Notes = Notes };
            DeliveryType = DeliveryTypeEnum.Delivery;
            manager.QRCode = null;
        }

        /// <summary>
        /// Removes the current slot fee lines before adding the new slot's fee, so changing slots
        /// replaces the fee instead of stacking it.
        /// </summary>
        public void SetSlot(Model.DeliverySlotsAvailable deliverySlot)
        {
            // ToList takes a snapshot first, because Remove changes Lines and the filtered
            // enumeration would otherwise run over a collection that is being modified.
            foreach (var item in Lines.Where(x => x.DeliveryTax).ToList())
            {
                Remove(item);
            }
            if (deliverySlot.DeliveryProductId != null)
            {
                var productToInclude = manager.GetProducts(Store, true)
                        .Where(p => p.product.ProductID == deliverySlot.DeliveryProductId).FirstOrDefault();

				var feeLine = Add(productToInclude, out List<Model.SectionProductObject> productsAllow, out string levelDescription);
                // The DeliveryTax flag is how SetSlot and CleanSlot find this fee line again
                // later.
                feeLine.DeliveryTax = true;
            }
        }

        /// <summary>
        /// Removes every line of the product. Any exception is swallowed, so callers never see a
        /// failure.
        /// </summary>
        public void CleanProduct(long productID)
        {
            try
            {
                foreach (var item in Lines.Where(x => x.ProductId == productID).ToList())
                {
                    Remove(item);
                }
            }
            catch
            {

            }

        }

        public void AddUniqueProduct(long productID)
        {
            try
            {
                // Removing first means the product ends up as one freshly added line. If the
                // lookup or Add throws, the error is swallowed after the removal has already
                // happened.
                CleanProduct(productID);
                var productToInclude = manager.GetProduct(Store, productID);
				Add(productToInclude, out List<Model.SectionProductObject> productsAllow, out string levelDescription);
            }
            catch 
            {

            }

        }

        public void CleanSlot()
        {
            foreach (var item in Lines.Where(x => x.DeliveryTax).ToList())
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Calls the three-argument overload first, which also clears the reservation and QR code,
        /// and then adds the slot type and client contact details. If an exception occurs after
        /// that first call, such as a null deliverySlot, the base delivery stays set.
        /// </summary>
        public void SetDelivery(Model.Address address, DateTime date, string notes, Model.DeliverySlotsAvailable deliverySlot, String clientName,
            String clientEmailAddress, String clientPhoneNumber)
        {
            try
            {
                SetDelivery(address, date, notes);

                delivery.DeliverySlotTypeId = deliverySlot.DeliverySlotTypeId;
                delivery.ClientName = clientName;
                delivery.ClientEmailAddress = clientEmailAddress;
                delivery.ClientPhoneNumber = clientPhoneNumber;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds the store's delivery product at the cost of the first DeliveryCosts entry, and only
        /// when that cost is positive. For example, [Cost 2.50] adds the product at 2.50, while an
        /// empty or null list, a zero cost or a null cost adds nothing. The product comes from the
        /// store found by storeId, but the costs come from the Store property.
        /// </summary>
        public void SetDelivery()
        {
            var wStore = manager.GetStore(this.storeId);

            if (wStore?.store != null && wStore.store.DeliveryProductID != null)
            {
                var productToInclude = manager.GetProduct(wStore, wStore.store.DeliveryProductID.Value);

                if (Store.DeliveryCosts?.Count > 0 && Store.DeliveryCosts[0].Cost > 0)
                    Add(productToInclude, Store.DeliveryCosts[0].Cost.Value);
            }
        }
        #endregion


        #region Validate&&PayPal

        /// <summary>
        /// Maps the reservation check: ErrorStoreBusinessHour becomes ErrorReservationBusinessHour,
        /// and any other non-OK result becomes ErrorReservation.
        /// </summary>
        private ValidationResult ValidateTableReservation()
        {
            var StoreObj = manager.GetStore(StoreId);

            var wResult = Model.Reservation.Validate(manager, StoreObj, reservation.Name, reservation.Date, reservation.People, reservation.Notes);
            if (wResult != Model.Reservation.ReservationResult.OK)
            {
                switch (wResult)
                {
                    case Model.Reservation.ReservationResult.ErrorStoreBusinessHour:
                        return ValidationResult.ErrorReservationBusinessHour;
                    default:
                        return ValidationResult.ErrorReservation;
                }
            }


            return ValidationResult.OK;
        }

        /// <summary>
        /// Validates cart and fills all properties
        /// </summary>
        public ValidationResult Validate(bool isClientUser = true)
        {
            // Local checks run first. A failure here returns without contacting the server.
            ValidationResult wPreRes = PreValidate(isClientUser);
            if (wPreRes != ValidationResult.OK)
                return wPreRes;

            try
            {
                HttpContent wContent = new StringContent(GetJson(false, DateTime.Now, null, null, isClientUser), UTF8Encoding.UTF8, "application/json");
                string wRes = manager.http.postRestResponse("api/transaction/validate", wContent);
                // A null response is reported as CommunicationFailure, which is kept apart from
                // the StoreCommunicationFailure used for exceptions.
                if (wRes == null)
                    return ValidationResult.CommunicationFailure;

                // setParssedLines swallows its own parse errors, so a malformed body still reaches
                // ValidateParssed with whatever was parsed.
                setParssedLines(wRes);
            }
            catch (HTTPException ex)
            {
                try
                {
                    // Error codes that are not matched below, a body that is not JSON or has no
                    // ErrorCode, and any other HTTP status, end as StoreCommunicationFailure.
                    if (ex.Code == HttpStatusCode.BadRequest || ex.Code == HttpStatusCode.NotFound)
                    {
                        var wRet = JObject.Parse(ex.MessageException);
                        int wErrorCode = (int)wRet["ErrorCode"];

                        // Example: a 400 or 404 response whose body is {"ErrorCode":142} returns
                        // PaymentFailed.
                        if (wErrorCode >= 140 && wErrorCode <= 144)
                            return ValidationResult.PaymentFailed;

                        if (wErrorCode == 241)
                            return ValidationResult.InvalidQRCode;

                        if (wErrorCode == 244)
                            return ValidationResult.ProductNotAvailable;
                    }
                    // The message comparisons are exact string matches. A 242 with any other text
                    // falls through to StoreCommunicationFailure.
                    if (ex.Code == HttpStatusCode.InternalServerError)
                    {
                        var wRet = JObject.Parse(ex.MessageException);
                        int wErrorCode = (int)wRet["ErrorCode"];
                        string wErrorMessage = (string)wRet["ErrorMessage"];

                        if (wErrorCode == 242 && wErrorMessage == "Produtos em falta")
                            return ValidationResult.LoyaltyProductNotAvailable;

                        if (wErrorCode == 242 && wErrorMessage == "Vale já utilizado.")
                            return ValidationResult.LoyaltyVoucherUsed;
                    }
                }
                catch (Exception)
                {
                }
                return ValidationResult.StoreCommunicationFailure;

            }
            catch (Exception)
            {
                return ValidationResult.StoreCommunicationFailure;
            }

            return ValidateParssed();
        }

        /// <summary>
        /// Follows the same flow as Validate but posts to a different endpoint and also reads the
        /// loyalty card. Only 400 responses are mapped, and code 243 additionally records
        /// LastValidationMessage.
        /// </summary>
        public ValidationResult ValidateWithLoyalty(bool isClientUser = true)
        {
            ValidationResult wPreRes = PreValidate(isClientUser);
            if (wPreRes != ValidationResult.OK)
                return wPreRes;

            try
            {
                HttpContent wContent = new StringContent(GetJson(false, DateTime.Now, null, null, isClientUser), UTF8Encoding.UTF8, "application/json");
                string wRes = manager.http.postRestResponse("api/transaction/validateWithLoyalty", wContent);
				if (wRes == null)
                    return ValidationResult.CommunicationFailure;

                setParssedLines(wRes);
                // The loyalty card is read from the same response only when the manager has a
                // LoyaltyManager.
                if (manager.LoyaltyManager != null)
                    GetParssedLoyaltyCard(wRes);
            }
            catch (HTTPException ex) // discover errors
            {
                // A body that is not JSON or has no ErrorCode ends as StoreCommunicationFailure.
                try
                {
                    if (ex.Code == HttpStatusCode.BadRequest)
                    {
                        var jsonReader = new Newtonsoft.Json.JsonTextReader( new System.IO.StringReader(ex.MessageException));
                        // With date parsing turned off, date-like strings in the error body stay
                        // as plain strings, so ErrorObject.ToString below returns them as sent
                        // rather than as reformatted dates.
                        jsonReader.DateParseHandling = Newtonsoft.Json.DateParseHandling.None;
                        Newtonsoft.Json.Linq.JObject wRet;
                        using (jsonReader)
                            wRet = Newtonsoft.Json.Linq.JObject.Load(jsonReader);
                        int wErrorCode = (int)wRet["ErrorCode"];

                        if (wErrorCode >= 140 && wErrorCode <= 144)
                            return ValidationResult.PaymentFailed;

                        if (wErrorCode == 241)
                            return ValidationResult.InvalidQRCode;

						if (wErrorCode == 243)
						{
                            // When ErrorObject is absent, LastValidationMessage is set to null,
                            // which clears any earlier message.
                            string wMess = null;
                            if (wRet.ContainsKey("ErrorObject"))
                                wMess = wRet["ErrorObject"].ToString();
                        
							LastValidationMessage = wMess;
							return ValidationResult.MaxRerquests;
						}
                    }
                }
                catch (Exception)
                {
                }
                return ValidationResult.StoreCommunicationFailure;
            }
            catch (Exception)
            {
                return ValidationResult.StoreCommunicationFailure;
            }

            return ValidateParssed();
        }

        private ValidationResult PreValidate(bool isClientUser = true)
        {
            // The checks run in order and the first failure wins. For example, a Products cart
            // with an Undefined delivery type and no lines returns DeliveryTypeNotDefined, not
            // InvalidProducts. The QR check applies only to client users with a DeliverHere
            // Products cart in a store that requires QR codes.
            if (Store.store.RequestWithQRCode && manager.QRCode == null && CartType == CartTypeEnum.Products && isClientUser && DeliveryType == DeliveryTypeEnum.DeliverHere)
                return ValidationResult.InvalidQRCode;

            if (DeliveryType == DeliveryTypeEnum.Undefined && CartType == CartTypeEnum.Products)
                return ValidationResult.DeliveryTypeNotDefined;

            if (Lines.Count == 0 && CartType == CartTypeEnum.Products)
                return ValidationResult.InvalidProducts; //Products not defined

            if (manager.user == null && isClientUser)
                return ValidationResult.ErrorUser; //User not exist

            // A table reservation is checked through ValidateTableReservation. For a delivery, the
            // code blocks on SearchDelivery's Result and passes only if that store list for the
            // address's zip code contains this cart's StoreId.
            if (DeliveryType == DeliveryTypeEnum.TableReservation)
                {
                //check if validation reservation is OK
                var wError = ValidateTableReservation();
                if (wError != ValidationResult.OK)
                    return wError;
            }
            else if (DeliveryType == DeliveryTypeEnum.Delivery)
            {
                //check if StoreId not allow delivery for the selected zipCode
                if (manager.SearchDelivery(delivery.Address.ZipCode, Store.address.CountryIso, delivery.Address.ZipCodeCity).Result.Count(x => x.store.StoreID == StoreId) == 0)
                    return ValidationResult.InvalidZipCode;
            } 

            return ValidationResult.OK;
        }

        private void setParssedLines(string content)
        {
            // Both lists are cleared before parsing, so results from an earlier validation never
            // survive a failed parse.
            LinesParsed.Clear();
            ResourcesParsed.Clear();

            try
            {
                var wRet = Newtonsoft.Json.Linq.JObject.Parse(content);

                // The outer try covers this loop and every field after it, so a bad product entry
                // stops the remaining products and skips all later fields.
                foreach (Newtonsoft.Json.Linq.JObject item in (Newtonsoft.Json.Linq.JArray)wRet["Products"])
                {
                    CartItem wItem = new CartItem();
                    // The line's ID as sent, which ApplyLinesParssed matches the cart's lines by.
                    wItem.Id = int.Parse(item["ID"].ToString());
                    wItem.ProductId = long.Parse(item["ProductId"].ToString());
                    wItem.Quantity = decimal.Parse(item["Quantity"].ToString());
                    // The unit price is derived from the line total: a Value of 7.50 with a
                    // Quantity of 3 gives 2.50. A Quantity of 0 throws, which the outer catch
                    // absorbs.
                    wItem.UnitPrice = decimal.Parse(item["Value"].ToString()) / wItem.Quantity;
                    wItem.Load(this);
                    LinesParsed.Add(wItem);
                }

                try
                {
                    // Each optional field has its own try. A missing key gives a null token whose
                    // ToString throws, and that skips only this field. An empty value leaves the
                    // previous value unchanged.
                    if (!string.IsNullOrEmpty(wRet["ClientLoyaltyCard"].ToString()))
                        this.ClientLoyaltyCard = wRet["ClientLoyaltyCard"].ToString();
                }
                catch
                {

                }

                try
                {
                    if (!string.IsNullOrEmpty(wRet["InvalidVouchers"].ToString()))
                        this.InvalidVouchers = wRet["InvalidVouchers"].ToString();
                }
                catch
                {

                }

                try
                {
                    if (!string.IsNullOrEmpty(wRet["LoyaltyToken"].ToString()))
                        this.LoyaltyToken = wRet["LoyaltyToken"].ToString();
                }
                catch
                {

                }

                try
                {
                    if (!string.IsNullOrEmpty(wRet["LoyaltyPrint"].ToString()))
                        this.LoyaltyPrint = wRet["LoyaltyPrint"].ToString();
                }
                catch
                {

                }

                try
                {
                    // The RequestWinRest value is stored in WinRestRequest after passing through
                    // UnZip.
                    if (!string.IsNullOrEmpty(wRet["RequestWinRest"].ToString()))
                        this.WinRestRequest = wRet["RequestWinRest"].ToString().UnZip();
                }
                catch
                {
                }

                try
                {
                    // The discount fields are parsed as a group. If DiscountLoyalty is missing,
                    // the three fields before it are updated and it and the two after it keep
                    // their earlier values.
                    Discount = decimal.Parse(wRet["Discount"].ToString());
                    DiscountType = (DiscountTypeEnum)short.Parse(wRet["DiscountType"].ToString());
                    DiscountValue = decimal.Parse(wRet["DiscountValue"].ToString());
                    DiscountLoyalty = decimal.Parse(wRet["DiscountLoyalty"].ToString());
                    DiscountInPercentage = decimal.Parse(wRet["DiscountInPercentage"].ToString());
                    DiscountLoyaltyPaymethod = decimal.Parse(wRet["DiscountLoyaltyPaymethod"].ToString());
                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
                
            }


        }

        /// <summary>
        /// Matches each parsed line to a cart line by Id and overwrites only a unit price that
        /// differs. Parsed lines without a match are ignored, and quantities are never touched.
        /// </summary>
        public void ApplyLinesParssed()
        {
            if (LinesParsed != null && LinesParsed.Count > 0)
            {
                foreach (var lp in LinesParsed)
                {
                    var item = Lines.Find(x => x.Id == lp.Id);
                    if (item != null && lp.UnitPrice != item.UnitPrice)
                        item.UnitPrice = lp.UnitPrice;
                }
            }

            // Resources is replaced even when no parsed lines exist.
            Resources = ResourcesParsed;

        }
        #endregion
    }
}
