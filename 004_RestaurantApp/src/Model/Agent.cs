
/*
 * Plain record of an agent belonging to an entity, with a name, an image and publish and deletion
 * flags.
 */
namespace RestaurantApp.Model
{
    public class Agent
    {
        public long AgentID { get; set; }

        public long EntityID { get; set; }

        public bool Published { get; set; }

        public bool MarkedForDeletion { get; set; }

        public string Name { get; set; }

        public string Image { get; set; }
    }
}
