/*
 * Each method hands its receiver unchanged to the Utils method of the same name and returns that
 * result, adding no checks of its own.
 */
namespace RestaurantApp
{
    /// <summary>
    /// The Utils conversions as extension methods.
    /// </summary>
    public static class UtilsExtensions
    {
        public static T Deserialize<T>(this string json)
        {
            return Utils.Deserialize<T>(json);
        }

        public static string Serialize(this object obj)
        {
            return Utils.Serialize(obj);
        }

        public static string UnZip(this string value)
        {
            return Utils.UnZip(value);
        }
    }
}
