/*
 * Turns a stored image path into a full image-delivery URL with fit resizing and automatic quality
 * and format. Empty values and existing http(s) URLs are returned untouched.
 */
namespace GalvaFen.Core
{
    public static class MediaManager
    {
        public static string GetCompleteUrl(string url, int? width = null)
        {
            if (string.IsNullOrWhiteSpace(url) || url.StartsWith("http"))
            {
                return url;
            }

            // A null or non-positive width fails this test, so no width is requested.
            if (width > 0)
            {
                return $"https://res.cloudinary.com/YOUR_CLOUD_NAME/image/upload/c_fit,w_{width.Value}/q_auto,f_auto/{url}";
            }

            return "https://res.cloudinary.com/YOUR_CLOUD_NAME/image/upload/c_fit/q_auto,f_auto/" + url;
        }
    }
}
