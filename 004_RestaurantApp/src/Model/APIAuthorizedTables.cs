/*
 * Data contract for a table entry with an id, a name and an active flag.
 */
using System.Runtime.Serialization;


namespace RestaurantApp.Model
{
    [DataContract]
    public class APIAuthorizedTables
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public bool Active { get; set; }
    }
}
