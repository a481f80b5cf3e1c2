// Stands in for Android.Views: View and ViewGroup (never laid out or drawn here, so their sizes stay
// 0), the property animator, and a dialog's Window with its layout parameters.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int MeasuredWidth { get; internal set; }
        public int MeasuredHeight { get; internal set; }
        public int PaddingLeft { get; internal set; }
        public int PaddingRight { get; internal set; }
        public int PaddingTop { get; internal set; }
        public int PaddingBottom { get; internal set; }
        public int ScrollX { get; internal set; }
        public int ScrollY { get; internal set; }

        public float Alpha { get; set; } = 1;
        public object Tag { get; set; }
        public bool Activated { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        internal Drawable Background { get; private set; }

        public void SetBackground(Drawable background) => Background = background;

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        // Nothing is laid out on this phone.
        public void RequestLayout()
        {
        }

        internal virtual string Describe() => GetType().Name;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        /// <summary>
        /// The child is appended with no parent check, unlike Android, which throws when the child
        /// already has a parent.
        /// </summary>
        public void AddView(View child) => children.Add(child);

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>
    /// Animations end at once: the phone draws no frames in between.
    /// </summary>
    public class ViewPropertyAnimator
    {
        readonly View view;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            view.Alpha = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration) => this;
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [System.Flags]
    public enum SoftInput
    {
        StateVisible = 4,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        /// <summary>
        /// Only Width and Height are copied and 0 is always returned. Android copies every set
        /// field and returns flags naming the fields that changed.
        /// </summary>
        public int CopyFrom(WindowManagerLayoutParams o)
        {
            Width = o.Width;
            Height = o.Height;
            return 0;
        }
    }

    public class Window
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        internal Drawable BackgroundDrawable { get; private set; }

        internal SoftInput SoftInputMode { get; private set; }

        public void SetBackgroundDrawable(Drawable drawable) => BackgroundDrawable = drawable;

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}
