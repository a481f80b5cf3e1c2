// Stands in for the restaurant platform's API server: the kiosks, their configurations and what
// the kiosks report (socket acknowledgements, status).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public partial class State
    {
        public List<Kiosk> Kiosks { get; set; } = new List<Kiosk>();
        /// <summary>Kiosk configurations: KioskConfigurationID, StoreID and the settings a kiosk reads.</summary>
        public List<JObject> KioskConfigurations { get; set; } = new List<JObject>();
        /// <summary>Kiosk access tokens and the kiosk each was issued to.</summary>
        public Dictionary<string, long> KioskTokens { get; } = new Dictionary<string, long>();
    }

    /// <summary>A kiosk of a store, logged in with its access code.</summary>
    public class Kiosk
    {
        public long KioskID { get; set; }
        public long StoreID { get; set; }
        public string AccessCode { get; set; }
        public long KioskConfigurationID { get; set; }
        /// <summary>The fee products the kiosk charges a take-away, a restaurant and a bag order.</summary>
        public List<long> TakeAwayFeeProductIds { get; set; } = new List<long>();
        public List<long> RestaurantFeeProductIds { get; set; } = new List<long>();
        public List<long> BagFeeProductIds { get; set; } = new List<long>();
        /// <summary>Its product templates (the templates, their products and exclusions), media schedules and suggestion family, as the kiosk reads them.</summary>
        public JToken ProductsTemplates { get; set; }
        public JToken MediaSchedules { get; set; }
        public JToken KioskSuggestionFamily { get; set; }
        public bool ConfigShowUnavailableProducts { get; set; }
        /// <summary>When the kiosk last acknowledged a data or a configuration update message.</summary>
        public DateTime? DataUpdate { get; set; }
        public DateTime? KioskConfigurationUpdate { get; set; }
        /// <summary>The last status the kiosk sent, as it sent it.</summary>
        public JToken Status { get; set; }
        public DateTime? StatusDate { get; set; }
    }
}
