// Stands in for the restaurant platform's API server: the data of its reservation, resource,
// delivery slot and queue services (which stores take reservations and how many people a slot
// holds, table reservations, resource zones and their bookings, delivery slot types, queue zones
// and tickets).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiServer
{
    public partial class State
    {
        public List<ReservationStore> ReservationStores { get; set; } = new List<ReservationStore>();
        public List<TableReservation> Reservations { get; set; } = new List<TableReservation>();
        public List<ResourceZone> ResourceZones { get; set; } = new List<ResourceZone>();
        public List<ResourceReservation> ResourceReservations { get; set; } = new List<ResourceReservation>();
        public List<DeliverySlotType> DeliverySlotTypes { get; set; } = new List<DeliverySlotType>();
        public List<QueueZone> QueueZones { get; set; } = new List<QueueZone>();
        public List<QueueTicket> QueueTickets { get; set; } = new List<QueueTicket>();

        /// <summary>True when a booking not cancelled, other than except, holds the detail's resource for its period on one of its days.</summary>
        public bool ResourceTaken(ResourceReservationDetail detail, ResourceReservationDetail except = null)
        {
            return ResourceReservations.SelectMany(r => r.Details).Any(d => d != except && !d.Cancelled && d.ResourceMatrixID == detail.ResourceMatrixID
                && d.ResourcePeriodID == detail.ResourcePeriodID && d.StartDate <= detail.EndDate && detail.StartDate <= d.EndDate);
        }
    }

    /// <summary>
    /// A store that takes table reservations: a slot starts every SlotMinutes from each opening of
    /// its business hours and holds at most PeoplePerSlot people.
    /// </summary>
    public class ReservationStore
    {
        public long StoreID { get; set; }
        public int SlotMinutes { get; set; }
        public int PeoplePerSlot { get; set; }
    }

    /// <summary>A table reservation of a client.</summary>
    public class TableReservation
    {
        public long ReservationID { get; set; }
        public long ClientID { get; set; }
        public long StoreID { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public short People { get; set; }
        public string Notes { get; set; }
        public string Phone { get; set; }
        public string Confirmation { get; set; }
        public bool Cancelled { get; set; }
        /// <summary>The order placed with the reservation, if any.</summary>
        public long? TransactionID { get; set; }
    }

    /// <summary>A zone of bookable resources (its matrix) and the periods each can be booked for, at their price.</summary>
    public class ResourceZone
    {
        public long ResourceZoneID { get; set; }
        public long StoreID { get; set; }
        public string Name { get; set; }
        public List<ResourcePeriod> Periods { get; set; } = new List<ResourcePeriod>();
        public List<ResourceMatrix> Matrix { get; set; } = new List<ResourceMatrix>();

        /// <summary>The detail's period at its price for each of its days.</summary>
        public decimal Price(ResourceReservationDetail detail)
        {
            return Periods.First(p => p.ResourcePeriodID == detail.ResourcePeriodID).Price * ((detail.EndDate.Date - detail.StartDate.Date).Days + 1);
        }
    }

    public class ResourcePeriod
    {
        public long ResourcePeriodID { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class ResourceMatrix
    {
        public long ResourceMatrixID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A booking of resources; ClientID 0 is one made at the store.</summary>
    public class ResourceReservation
    {
        public long ResourceReservationID { get; set; }
        public long ClientID { get; set; }
        public long StoreID { get; set; }
        public DateTime Date { get; set; }
        public List<ResourceReservationDetail> Details { get; set; } = new List<ResourceReservationDetail>();
    }

    /// <summary>One resource of a booking, for one period on each day from StartDate to EndDate.</summary>
    public class ResourceReservationDetail
    {
        public long ResourceReservationDetailID { get; set; }
        public long ResourceMatrixID { get; set; }
        public long ResourcePeriodID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal? Price { get; set; }
        public bool Cancelled { get; set; }
    }

    /// <summary>
    /// A delivery slot of a store: orders from MinimumTotal; the delivery fee product is charged
    /// below FreeFromTotal (always when it is null).
    /// </summary>
    public class DeliverySlotType
    {
        public int DeliverySlotTypeId { get; set; }
        public long StoreID { get; set; }
        /// <summary>Name by language ID.</summary>
        public Dictionary<int, string> Names { get; set; } = new Dictionary<int, string>();
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public decimal MinimumTotal { get; set; }
        public long? DeliveryProductId { get; set; }
        public decimal? FreeFromTotal { get; set; }
    }

    public class QueueZone
    {
        public long QueueZoneID { get; set; }
        public long StoreID { get; set; }
        /// <summary>Name by language ID.</summary>
        public Dictionary<int, string> Names { get; set; } = new Dictionary<int, string>();
    }

    /// <summary>A ticket of a queue; ClientID null is one taken at the store, Called once its number was called.</summary>
    public class QueueTicket
    {
        public long QueueTicketID { get; set; }
        public long QueueZoneID { get; set; }
        public long? ClientID { get; set; }
        public int Number { get; set; }
        public int? People { get; set; }
        public DateTime Date { get; set; }
        public bool Called { get; set; }
    }
}
