using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;

namespace RestaurantApp.Model
{
    /// <summary>
    /// A table reservation of the user.
    /// </summary>
    public class Reservation
    {
        public long ReservationID { get; set; }
        public long StoreID { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public short People { get; set; }
        public string Notes { get; set; }
        public string Phone { get; set; }
        public string Confirmation { get; set; }
        public bool Cancelled { get; set; }
        /// <summary>
        /// The order booked with the table, if any.
        /// </summary>
        public long? TransactionID { get; set; }

        public enum ReservationResult
        {
            OK,
            ErrorStoreBusinessHour,
            ErrorStoreAllowReservations,
            Error
        }

        /// <summary>
        /// Checks that the store takes reservations and is open at the reserved time.
        /// </summary>
        public static ReservationResult Validate(Manager manager, StoreObject store, string name, DateTime date, short people, string notes)
        {
            if (!store.store.Reservations)
                return ReservationResult.ErrorStoreAllowReservations;
            if (!store.isOpenOnDate(date))
                return ReservationResult.ErrorStoreBusinessHour;
            return ReservationResult.OK;
        }

        public static ReservationResult NewReservation(Manager manager, StoreObject store, string name, DateTime date, short people, string notes, string phone)
        {
            var result = Validate(manager, store, name, date, people, notes);
            if (result != ReservationResult.OK)
                return result;
            try
            {
                var url = GetNewReservationUrl(store, name, date, people, notes) + "&phone=" + WebUtility.UrlEncode(phone ?? "");
                manager.http.postRestResponse(url, null, false);
                return ReservationResult.OK;
            }
            catch (Exception)
            {
                return ReservationResult.Error;
            }
        }

        /// <summary>
        /// Books the table together with the cart's order (json, the order body). response is the
        /// server's reply, an order reply that also carries ReservationId and Confirmation.
        /// </summary>
        public static ReservationResult NewReservation(Manager manager, StoreObject store, string name, DateTime date, short people, string notes, string json, bool payment, out long reservationID, out string confirmation, out long orderID, string token, out string response)
        {
            reservationID = 0;
            confirmation = null;
            orderID = 0;
            response = null;
            var result = Validate(manager, store, name, date, people, notes);
            if (result != ReservationResult.OK)
                return result;
            try
            {
                var url = GetNewReservationUrl(store, name, date, people, notes) + "&payment=" + payment;
                if (!string.IsNullOrEmpty(token))
                    url += "&token=" + WebUtility.UrlEncode(token);
                var content = json != null ? new StringContent(json, Encoding.UTF8, "application/json") : null;
                response = manager.http.postRestResponse(url, content, false);

                var reply = JObject.Parse(response);
                reservationID = (long?)reply["ReservationId"] ?? 0;
                confirmation = (string)reply["Confirmation"];
                orderID = (long?)reply["TransactionId"] ?? 0;
                return ReservationResult.OK;
            }
            catch (Exception)
            {
                return ReservationResult.Error;
            }
        }

        private static string GetNewReservationUrl(StoreObject store, string name, DateTime date, short people, string notes)
        {
            return string.Format("api/reservation/new?storeID={0}&name={1}&date={2}&people={3}&notes={4}",
                store.store.StoreID, WebUtility.UrlEncode(name ?? ""), date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), people, WebUtility.UrlEncode(notes ?? ""));
        }

        /// <summary>
        /// The user's reservations, one when reservationId is given; null on failure.
        /// </summary>
        public static List<Reservation> GetReservations(Manager manager, long? reservationId, DateTime? sinceDate)
        {
            var url = "api/reservation/get?languageID=" + manager.CurrentLanguage.LanguageID;
            if (reservationId != null)
                url += "&reservationID=" + reservationId.Value;
            if (sinceDate != null)
                url += "&sinceDate=" + sinceDate.Value.ToString("yyyy-MM-dd");
            try
            {
                return Utils.Deserialize<List<Reservation>>(manager.http.getRestResponse(url));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool CancelReservation(Manager manager, long reservationId)
        {
            try
            {
                manager.http.postRestResponse("api/reservation/cancel?reservationID=" + reservationId, null, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A booking of resources (a place in a zone for some periods) by the user.
    /// </summary>
    public class ResourceReservation
    {
        public long ResourceReservationID { get; set; }
        public long StoreID { get; set; }
        public DateTime Date { get; set; }
        public List<NewReservationDetail> Details { get; set; }

        /// <summary>
        /// Null on failure.
        /// </summary>
        public static List<ResourceReservation> GetClientReservations(Manager manager, DateTime? sinceDate)
        {
            var url = "api/reservation/GetResourceReservations";
            if (sinceDate != null)
                url += "?sinceDate=" + sinceDate.Value.ToString("yyyy-MM-dd");
            try
            {
                return Utils.Deserialize<List<ResourceReservation>>(manager.http.getRestResponse(url));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ResourceReservation GetResourceReservation(Manager manager, long id)
        {
            try
            {
                return Utils.Deserialize<ResourceReservation>(manager.http.getRestResponse("api/reservation/GetResourceReservation?resourceReservationID=" + id));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Calls on one detail (one resource and period) of a resource reservation.
    /// </summary>
    public class ResourceReservationDetail
    {
        public static NewReservationDetail GetReservationDetail(Manager manager, long id)
        {
            try
            {
                return Utils.Deserialize<NewReservationDetail>(manager.http.getRestResponse("api/reservation/GetReservationDetail?resourceReservationDetailID=" + id));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool CancelResourceReservationDetail(Manager manager, long id)
        {
            try
            {
                manager.http.postRestResponse("api/reservation/CancelReservationDetail?resourceReservationDetailID=" + id, null, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the detail to another resource.
        /// </summary>
        public static bool ChangeResourceReservationDetail(Manager manager, long id, long resourceMatrixId)
        {
            try
            {
                manager.http.postRestResponse(string.Format("api/reservation/ChangeReservationDetail?resourceReservationDetailID={0}&resourceMatrixID={1}", id, resourceMatrixId), null, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// One detail of a resource reservation: a resource (matrix place) for a period between two dates.
    /// </summary>
    public class NewReservationDetail
    {
        public long ResourceReservationDetailID { get; set; }
        public long ResourceReservationID { get; set; }
        public long ResourceMatrixID { get; set; }
        public long ResourcePeriodID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal? Price { get; set; }
        public bool Cancelled { get; set; }
    }

    /// <summary>
    /// One bookable place of a zone.
    /// </summary>
    public class ResourceMatrix
    {
        public long ResourceMatrixID { get; set; }
        public ResourceObject Resource { get; set; }
        public ResourceZone Zone { get; set; }
    }

    public class ResourceObject
    {
        public List<ResourcePeriod> ResourcesPeriod { get; set; }
    }

    /// <summary>
    /// A period a resource can be booked for, at its price.
    /// </summary>
    public class ResourcePeriod
    {
        public long ResourcePeriodID { get; set; }
        public decimal? Price { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// A zone of resources; MatrixChanged tells listeners that its places were booked or freed.
    /// </summary>
    public class ResourceZone
    {
        public event EventHandler MatrixChanged;

        public void OnMatrixChanged(EventArgs e)
        {
            MatrixChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// An extra that can be added to a resource booking.
    /// </summary>
    public class ResourceExtra
    {
        public long ResourceTypeExtraID { get; set; }
        public decimal? Price { get; set; }
    }

    /// <summary>
    /// A delivery slot type of a store: its daily window and the least order total it takes.
    /// </summary>
    public class DeliverySlots
    {
        public int DeliverySlotTypeId { get; set; }
        public string Name { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public decimal MinimumTotal { get; set; }

        public static List<DeliverySlots> GetDeliverySlots(Manager manager, StoreObject store)
        {
            var url = string.Format("api/query/GetDeliverySlots?storeID={0}&languageID={1}", store.store.StoreID, manager.CurrentLanguage.LanguageID);
            return Utils.Deserialize<List<DeliverySlots>>(manager.http.getRestResponse(url));
        }
    }

    /// <summary>
    /// A delivery slot still free for an order of the given total, with its fee product.
    /// </summary>
    public class DeliverySlotsAvailable
    {
        public int? DeliverySlotTypeId { get; set; }
        public long? DeliveryProductId { get; set; }

        public static List<DeliverySlotsAvailable> GetDeliverySlotsAvailable(Manager manager, StoreObject store, decimal total)
        {
            var url = string.Format("api/query/GetDeliverySlotsAvailable?storeID={0}&total={1}&languageID={2}", store.store.StoreID, total.ToString("0.00", CultureInfo.InvariantCulture), manager.CurrentLanguage.LanguageID);
            return Utils.Deserialize<List<DeliverySlotsAvailable>>(manager.http.getRestResponse(url));
        }
    }
}
