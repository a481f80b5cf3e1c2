/*
 * Pairs an hour value with an occupancy figure for that hour.
 */
namespace RestaurantApp
{
    public class AxisResponse
    {
        public int Hour { get; set; }
        public int Occupancy { get; set; }
    }
}
