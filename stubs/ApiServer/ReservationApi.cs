// Stands in for the restaurant platform's API server (api/…): table reservations and their free
// slots, the client's resource reservations, a store's delivery slots and its queues with their
// tickets, at the paths the client library's Manager and model loaders use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class ReservationApi
    {
        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api");
            // The client's own reservations and tickets: the calls carry its platform token.
            var reservation = SignedIn(api.MapGroup("reservation"));
            var queue = SignedIn(api.MapGroup("QueueManagement"));

            // The slots between the two days (both included) still holding peopleToAdd more people.
            api.MapGet("reservation/GetFreeSlots", (HttpContext c) =>
            {
                var settings = State.ReservationStores.FirstOrDefault(r => r.StoreID.ToString() == Query(c, "storeID"));
                if (!Date(c, "startDate", out var start) || !Date(c, "endDate", out var end) || !short.TryParse(Query(c, "peopleToAdd"), out var people))
                    return Error(StatusCodes.Status400BadRequest, "startDate, endDate and peopleToAdd are required");
                if (settings == null)
                    return Json(new DateTime[0]);
                return Json(Enumerable.Range(-1, Math.Max(0, (end.Date - start.Date).Days + 2))
                    .SelectMany(d => Slots(settings, start.Date.AddDays(d)))
                    .Where(s => s >= start.Date && s < end.Date.AddDays(1) && s > DateTime.Now && Booked(settings, s) + people <= settings.PeoplePerSlot)
                    .OrderBy(s => s));
            });
            reservation.MapPost("new", async Task<IResult> (HttpContext c) =>
            {
                var settings = State.ReservationStores.FirstOrDefault(r => r.StoreID.ToString() == Query(c, "storeID"));
                if (settings == null)
                    return Error(StatusCodes.Status400BadRequest, "The store takes no reservations");
                if (!Date(c, "date", out var date) || !short.TryParse(Query(c, "people"), out var people) || people < 1)
                    return Error(StatusCodes.Status400BadRequest, "date and people are required");
                var slot = Enumerable.Range(-1, 2).SelectMany(d => Slots(settings, date.Date.AddDays(d)))
                    .Where(s => s <= date && date < s.AddMinutes(settings.SlotMinutes)).Select(s => (DateTime?)s).FirstOrDefault();
                if (slot == null || date < DateTime.Now)
                    return Error(StatusCodes.Status400BadRequest, "The store takes no reservations at that time");
                if (Booked(settings, slot.Value) + people > settings.PeoplePerSlot)
                    return Error(StatusCodes.Status409Conflict, "The slot is full");

                // The order sent with the reservation (the payment overload) is placed for its date,
                // as an order sent on its own; a refused order makes no reservation.
                var order = await Body(c.Request);
                var reply = new JObject();
                if (order.HasValues)
                {
                    reply = OrdersApi.Place(c, order, string.Equals(Query(c, "payment"), "true", StringComparison.OrdinalIgnoreCase), date, out var refusal);
                    if (refusal != null)
                        return refusal;
                }
                var created = new TableReservation
                {
                    ReservationID = State.Reservations.Select(r => r.ReservationID).DefaultIfEmpty(0).Max() + 1,
                    ClientID = ClientOf(c).ClientID,
                    StoreID = settings.StoreID,
                    Name = Query(c, "name"),
                    Date = date,
                    People = people,
                    Notes = Query(c, "notes"),
                    Phone = Query(c, "phone"),
                    Confirmation = State.NewToken().Substring(0, 6).ToUpperInvariant(),
                    TransactionID = (long?)reply["TransactionId"],
                };
                State.Reservations.Add(created);
                reply["ReservationId"] = created.ReservationID;
                reply["Confirmation"] = created.Confirmation;
                return Json(reply);
            });
            reservation.MapGet("get", (HttpContext c) =>
            {
                var sinceDate = Date(c, "sinceDate", out var since);
                return Json(State.Reservations
                    .Where(r => r.ClientID == ClientOf(c).ClientID && (Query(c, "reservationID") == null || r.ReservationID.ToString() == Query(c, "reservationID")) && (!sinceDate || r.Date >= since))
                    .OrderBy(r => r.Date)
                    .Select(r => new { r.ReservationID, r.StoreID, r.Name, r.Date, r.People, r.Notes, r.Phone, r.Confirmation, r.Cancelled, r.TransactionID }));
            });
            reservation.MapPost("cancel", (HttpContext c) =>
            {
                var found = State.Reservations.FirstOrDefault(r => r.ClientID == ClientOf(c).ClientID && r.ReservationID.ToString() == Query(c, "reservationID"));
                if (found == null)
                    return Error(StatusCodes.Status404NotFound, "No such reservation");
                found.Cancelled = true;
                return Json(true);
            });

            // Resource reservations: a client's bookings and, since a day, those with a detail ending on or after it.
            reservation.MapGet("GetResourceReservations", (HttpContext c) =>
            {
                var sinceDate = Date(c, "sinceDate", out var since);
                return Json(State.ResourceReservations
                    .Where(r => r.ClientID == ClientOf(c).ClientID && (!sinceDate || r.Details.Any(d => d.EndDate >= since)))
                    .Select(ResourceReservationReply));
            });
            reservation.MapGet("GetResourceReservation", (HttpContext c) =>
            {
                var found = State.ResourceReservations.FirstOrDefault(r => r.ClientID == ClientOf(c).ClientID && r.ResourceReservationID.ToString() == Query(c, "resourceReservationID"));
                return found == null ? Error(StatusCodes.Status404NotFound, "No such resource reservation") : Json(ResourceReservationReply(found));
            });
            reservation.MapGet("GetReservationDetail", (HttpContext c) =>
            {
                var (owner, detail) = Detail(c);
                return detail == null ? Error(StatusCodes.Status404NotFound, "No such reservation detail") : Json(DetailReply(owner, detail));
            });
            reservation.MapPost("CancelReservationDetail", (HttpContext c) =>
            {
                var (_, detail) = Detail(c);
                if (detail == null)
                    return Error(StatusCodes.Status404NotFound, "No such reservation detail");
                detail.Cancelled = true;
                return Json(true);
            });
            // Moves the detail to another resource of its store offering its period, when that one is free on its days.
            reservation.MapPost("ChangeReservationDetail", (HttpContext c) =>
            {
                var (owner, detail) = Detail(c);
                if (detail == null)
                    return Error(StatusCodes.Status404NotFound, "No such reservation detail");
                var zone = State.ResourceZones.FirstOrDefault(z => z.StoreID == owner.StoreID
                    && z.Matrix.Any(m => m.ResourceMatrixID.ToString() == Query(c, "resourceMatrixID")) && z.Periods.Any(p => p.ResourcePeriodID == detail.ResourcePeriodID));
                if (zone == null)
                    return Error(StatusCodes.Status404NotFound, "The store has no such resource for the detail's period");
                var moved = new ResourceReservationDetail { ResourceMatrixID = long.Parse(Query(c, "resourceMatrixID")), ResourcePeriodID = detail.ResourcePeriodID, StartDate = detail.StartDate, EndDate = detail.EndDate };
                if (State.ResourceTaken(moved, detail))
                    return Error(StatusCodes.Status409Conflict, "The resource is taken on those days");
                detail.ResourceMatrixID = moved.ResourceMatrixID;
                detail.Price = zone.Price(detail);
                return Json(true);
            });

            api.MapGet("query/GetDeliverySlots", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c));
                return Json(State.DeliverySlotTypes.Where(s => s.StoreID.ToString() == Query(c, "storeID"))
                    .Select(s => new { s.DeliverySlotTypeId, Name = s.Names.GetValueOrDefault(language.LanguageID), s.StartTime, s.EndTime, s.MinimumTotal }));
            });
            // The slots that take an order of the total, with the fee product it is charged.
            api.MapGet("query/GetDeliverySlotsAvailable", (HttpContext c) =>
            {
                if (!decimal.TryParse(Query(c, "total"), NumberStyles.Number, CultureInfo.InvariantCulture, out var total))
                    return Error(StatusCodes.Status400BadRequest, "total is required");
                return Json(State.DeliverySlotTypes.Where(s => s.StoreID.ToString() == Query(c, "storeID") && total >= s.MinimumTotal)
                    .Select(s => new { s.DeliverySlotTypeId, DeliveryProductId = total >= s.FreeFromTotal ? null : s.DeliveryProductId }));
            });

            api.MapGet("QueueManagement/GetZones", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c));
                return Json(State.QueueZones.Where(z => z.StoreID.ToString() == Query(c, "storeID"))
                    .Select(z => new { z.QueueZoneID, z.StoreID, Name = z.Names.GetValueOrDefault(language.LanguageID) }));
            });
            // The next number of the zone; the reply is a list holding the ticket taken.
            queue.MapPost("TakeTicketNumber", (HttpContext c) =>
            {
                var zone = State.QueueZones.FirstOrDefault(z => z.QueueZoneID.ToString() == Query(c, "zoneID"));
                if (zone == null)
                    return Error(StatusCodes.Status404NotFound, "No such queue zone");
                var ticket = new QueueTicket
                {
                    QueueTicketID = State.QueueTickets.Select(t => t.QueueTicketID).DefaultIfEmpty(0).Max() + 1,
                    QueueZoneID = zone.QueueZoneID,
                    ClientID = ClientOf(c).ClientID,
                    Number = State.QueueTickets.Where(t => t.QueueZoneID == zone.QueueZoneID).Select(t => t.Number).DefaultIfEmpty(0).Max() + 1,
                    People = int.TryParse(Query(c, "persons"), out var persons) ? persons : null,
                    Date = DateTime.Now,
                };
                State.QueueTickets.Add(ticket);
                return Json(new[] { TicketReply(ticket) });
            });
            queue.MapGet("GetTickets", (HttpContext c) =>
                Json(State.QueueTickets
                    .Where(t => t.ClientID == ClientOf(c).ClientID && (Query(c, "storeID") == null || Zone(t).StoreID.ToString() == Query(c, "storeID")))
                    .OrderBy(t => t.Date)
                    .Select(TicketReply)));
            queue.MapGet("GetTicket", (HttpContext c) =>
            {
                var found = State.QueueTickets.FirstOrDefault(t => t.ClientID == ClientOf(c).ClientID && t.QueueTicketID.ToString() == Query(c, "ticketID"));
                return found == null ? Error(StatusCodes.Status404NotFound, "No such ticket") : Json(TicketReply(found));
            });
        }

        static bool Date(HttpContext c, string name, out DateTime date)
        {
            return DateTime.TryParse(Query(c, name), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>The reservation slots that start on the day: every SlotMinutes from each opening, each ending by the closing.</summary>
        static IEnumerable<DateTime> Slots(ReservationStore settings, DateTime day)
        {
            var store = State.Stores.First(s => s.StoreID == settings.StoreID);
            return store.BusinessHours.Where(h => h.DayOfWeek == (int)day.DayOfWeek).SelectMany(h =>
                Enumerable.Range(0, h.WorkingTime / settings.SlotMinutes)
                    .Select(i => day + TimeSpan.Parse(h.TimeOpen, CultureInfo.InvariantCulture) + TimeSpan.FromMinutes(i * settings.SlotMinutes)));
        }

        /// <summary>The people of the reservations not cancelled in the slot.</summary>
        static int Booked(ReservationStore settings, DateTime slot)
        {
            return State.Reservations.Where(r => r.StoreID == settings.StoreID && !r.Cancelled && r.Date >= slot && r.Date < slot.AddMinutes(settings.SlotMinutes)).Sum(r => r.People);
        }

        /// <summary>The signed-in client's detail named by resourceReservationDetailID, with its reservation.</summary>
        static (ResourceReservation, ResourceReservationDetail) Detail(HttpContext c)
        {
            return State.ResourceReservations.Where(r => r.ClientID == ClientOf(c).ClientID)
                .SelectMany(r => r.Details.Select(d => (r, d)))
                .FirstOrDefault(x => x.d.ResourceReservationDetailID.ToString() == Query(c, "resourceReservationDetailID"));
        }

        static object DetailReply(ResourceReservation owner, ResourceReservationDetail d)
        {
            return new { d.ResourceReservationDetailID, owner.ResourceReservationID, d.ResourceMatrixID, d.ResourcePeriodID, d.StartDate, d.EndDate, d.Price, d.Cancelled };
        }

        static object ResourceReservationReply(ResourceReservation r)
        {
            return new { r.ResourceReservationID, r.StoreID, r.Date, Details = r.Details.Select(d => DetailReply(r, d)) };
        }

        static QueueZone Zone(QueueTicket ticket)
        {
            return State.QueueZones.First(z => z.QueueZoneID == ticket.QueueZoneID);
        }

        /// <summary>The ticket with its place among the zone's tickets still waiting (0 once called).</summary>
        static object TicketReply(QueueTicket t)
        {
            var position = t.Called ? 0 : State.QueueTickets.Count(o => o.QueueZoneID == t.QueueZoneID && !o.Called && o.Number < t.Number) + 1;
            return new { t.QueueTicketID, t.QueueZoneID, Zone(t).StoreID, t.Number, t.People, t.Date, Position = position };
        }
    }
}
