// Stands in for Android.Widget and Android.Text: the text, edit, image and progress views, list
// scroll events, and the text paint and static layout used to fit text.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal Bitmap Bitmap { get; private set; }

        internal int ResourceId { get; private set; }

        public void SetImageBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
            ResourceId = 0;
        }

        public void SetImageResource(int resId)
        {
            Bitmap = null;
            ResourceId = resId;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        public bool Indeterminate { get; set; }
    }

    public enum ScrollState
    {
        Idle = 0,
    }

    public class AbsListView : ViewGroup
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(ScrollState scrollState)
            {
                ScrollState = scrollState;
            }

            public ScrollState ScrollState { get; }
        }
    }
}

namespace Android.Text
{
    public class TextPaint : Paint
    {
        public float TextSize { get; set; } = 14;
    }

    public class Layout
    {
        public enum Alignment
        {
            AlignNormal,
        }
    }

    /// <summary>
    /// Breaks text into lines of the given width, taking each character as half the text size wide.
    /// </summary>
    public class StaticLayout : Layout
    {
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            var textWidth = source.Length * paint.TextSize / 2;
            // Unlike Android's StaticLayout, which measures glyphs with the paint and breaks at
            // spaces and newlines, this counts only the estimated width: 20 characters at size 14
            // make 140, so a width of 100 gives 2 lines.
            LineCount = width <= 0 ? source.Length : Math.Max(1, (int)Math.Ceiling(textWidth / width));
        }

        public int LineCount { get; }
    }
}
