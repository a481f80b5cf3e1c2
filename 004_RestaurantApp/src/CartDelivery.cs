/*
 * Holds delivery details for a cart: address, notes, optional date, slot type and provider ids,
 * plus the client's name, email and phone.
 */
namespace RestaurantApp
{
	using RestaurantApp.Model;
	using System;
	
	public class CartDelivery {
		public RestaurantApp.Model.Address Address { get; set; }

		public string Notes { get; set; }

		public DateTime? Date { get; set; }

		public int? DeliverySlotTypeId { get; set; }

		public long? DeliveryProviderID { get; set; }
        
		public string ClientName { get; set; }

		public string ClientEmailAddress { get; set; }
		public string ClientPhoneNumber { get; set; }
	}
}
