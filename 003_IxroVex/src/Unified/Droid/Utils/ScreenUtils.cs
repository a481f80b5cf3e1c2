using Android.Graphics;
using Android.Util;

namespace Unified.Droid.Utils
{
    /// <summary>
    /// Static cache of display metrics; every member reads null (or NaN for conversions) until
    /// InitializeScreenUtils has run once.
    /// </summary>
    public static class ScreenUtils
    {
        /// <summary>
        /// Scale factor from dp to px, e.g. 2.0 means one dp spans two pixels.
        /// </summary>
        public static double? ScreenDensity
        {
            get;
            private set;
        }

        public static double? ScreenDensityDPI
        {
            get;
            private set;
        }

        public static int? ScreenFullWidth
        {
            get;
            private set;
        }

        public static int? ScreenFullHeight
        {
            get;
            private set;
        }

        public static int? ScreenWidth
        {
            get
            {
                // Lifted division: full pixels over density gives dp, truncated toward zero, e.g.
                // 1080 px at density 2.625 gives 411.
                if (ScreenFullWidth != null && ScreenDensity != null)
                    return (int)(ScreenFullWidth / ScreenDensity);

                return null;
            }
        }

        public static int? ScreenHeight
        {
            get
            {
                if (ScreenFullHeight != null && ScreenDensity != null)
                    return (int)(ScreenFullHeight / ScreenDensity);

                return null;
            }
        }

        /// <summary>
        /// Overwrites all four values on each call; a null displayMetrics throws here before
        /// anything is stored.
        /// </summary>
        public static void InitializeScreenUtils(DisplayMetrics displayMetrics)
        {
            ScreenDensity = displayMetrics.Density;
            // The DPI value is cast to int, so ScreenDensityDPI always holds a whole number.
            ScreenDensityDPI = (int)displayMetrics.DensityDpi;
            ScreenFullWidth = displayMetrics.WidthPixels;
            ScreenFullHeight = displayMetrics.HeightPixels;
        }

        /// <summary>
        /// Converts device-independent pixels (dp) into device-specific pixels (px) based upon the screen density.
        /// </summary>
        /// <param name="dps">The device-independent pixels to convert to device-specific pixels.</param>
        /// <returns>The value from <paramref name="dps"/> represented in device-specific pixels.</returns>
        public static double GetPixels(double dps) => dps * ScreenDensity ?? double.NaN;

        /// <summary>
        /// Converts device-specific pixels (px) into device-independent pixels (dp) based upon the screen density.
        /// </summary>
        /// <param name="pixels">The device-specific pixels to convert to device-independent pixels.</param>
        /// <returns>The value from <paramref name="pixels"/> represented in device-independent pixels.</returns>
        public static double GetDps(double pixels) => pixels / ScreenDensity ?? double.NaN;
    }
}
