// Stands in for the restaurant platform's API server: the ratings its clients give (api/rating/…).
using System;
using System.Collections.Generic;

namespace ApiServer
{
    public partial class State
    {
        public List<ClientRating> Ratings { get; set; } = new List<ClientRating>();
    }

    /// <summary>
    /// A client's rating of one item (RatingType and ID name it, e.g. 2 and a product ID): one
    /// per client and item, a new one takes the old one's place.
    /// </summary>
    public class ClientRating
    {
        public long RatingID { get; set; }
        public int RatingType { get; set; }
        public long ID { get; set; }
        public long ClientID { get; set; }
        /// <summary>The rate given, or the mean of the criteria's rates.</summary>
        public decimal Value { get; set; }
        public List<CriterionRate> Rates { get; set; }
        public string Title { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }
    }

    public class CriterionRate
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
