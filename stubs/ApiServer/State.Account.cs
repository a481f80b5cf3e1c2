// Stands in for the restaurant platform's API server: what it keeps of the app's client accounts
// beyond the clients themselves (social sign-ins, addresses, uploaded photos, images submitted to
// stores).
using System;
using System.Collections.Generic;

namespace ApiServer
{
    public partial class State
    {
        /// <summary>Social sign-ins, by "{mode}:{id}", and the client each signs in.</summary>
        public Dictionary<string, long> ExternalLogins { get; set; } = new Dictionary<string, long>();
        public List<ClientAddress> ClientAddresses { get; set; } = new List<ClientAddress>();
        /// <summary>Uploaded photos by the path given back for them.</summary>
        public Dictionary<string, byte[]> Photos { get; } = new Dictionary<string, byte[]>();
        public List<ClientStoreImage> ClientStoreImages { get; set; } = new List<ClientStoreImage>();
    }

    /// <summary>An address a client saved.</summary>
    public class ClientAddress
    {
        public long AddressID { get; set; }
        public long ClientID { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string ZipCodeCity { get; set; }
        public string Description { get; set; }
    }

    /// <summary>An image a client submitted for a store.</summary>
    public class ClientStoreImage
    {
        public long ClientStoreImageID { get; set; }
        public long ClientID { get; set; }
        public long StoreID { get; set; }
        public string ImagePath { get; set; }
        public DateTime Date { get; set; }
    }
}
