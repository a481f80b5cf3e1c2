/*
 * Static helper testing whether a string is made only of ASCII digits.
 */
using Xamarin.Forms;
using RestaurantApp;
using GalvaFen.Resources;

namespace GalvaFen.Core
{
    public class CoreUtils
    {
        public static bool IsDigits(string s)
        {
            if (s == null || s == "")
                return (false);
            for (int i = 0; i < s.Length; i++)
                if (s[i] < 48 || s[i] > 57) return (false);
            return (true);
        }
    }
}
