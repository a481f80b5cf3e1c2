// Stand-in for Xamarin.Forms.Maps.Distance: a length on the ground, in meters.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
    }
}
