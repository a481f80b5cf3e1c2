// Stands in for Android.Graphics and Android.Graphics.Drawables: colours, points and rectangles,
// bitmaps that hold only their size, and the canvas, paint, shaders and drawables, which draw nothing.
using System;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        public static Color Transparent => new Color(0);

        public static implicit operator int(Color color) => color.argb;

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;

        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;

        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;

        public static int GetBlueComponent(int color) => color & 0xFF;

        public static Color Argb(int alpha, int red, int green, int blue) =>
            new Color((alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));
    }

    public class Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    public class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public bool HasAlpha { get; set; }

        /// <summary>
        /// The bitmap holds only its size and no pixels, and the config is ignored, whereas Android
        /// allocates a pixel buffer of that format.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// No pixels are scaled or copied; only HasAlpha carries over from the source.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(dstWidth, dstHeight) { HasAlpha = src.HasAlpha };

        public sealed class Config
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        /// <summary>
        /// Nothing is drawn onto the bitmap, unlike Android's Canvas, which paints the rounded
        /// rectangle.
        /// </summary>
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        internal Shader Shader { get; private set; }

        public Shader SetShader(Shader shader)
        {
            Shader = shader;
            return shader;
        }
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode
        {
            TileMode()
            {
            }

            public static TileMode Clamp { get; } = new TileMode();
        }
    }

    public class BitmapShader : Shader
    {
        /// <summary>
        /// The bitmap and tile modes are not kept.
        /// </summary>
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        internal int Color { get; private set; }
        internal int StrokeWidth { get; private set; }
        internal int StrokeColor { get; private set; }
        internal float CornerRadius { get; private set; }

        public void SetColor(int argb) => Color = argb;

        public void SetStroke(int width, int color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}
