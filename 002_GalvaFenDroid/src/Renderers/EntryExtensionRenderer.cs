/*
 * Android renderer for EntryExtension that gives the native text box a rounded, bordered
 * background. The background is a GradientDrawable filled with the element's background color,
 * whose stroke width and corner radius are converted to pixels via Context.ToPixels. It is built
 * when the native control is created and built again on any border property change or background
 * color update.
 */
using Android.Content;
using Android.Graphics.Drawables;
using System.ComponentModel;
using GalvaFen.Droid.Renderers;
using GalvaFen.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EntryExtension), typeof(EntryExtensionRenderer))]
namespace GalvaFen.Droid.Renderers
{
    public class EntryExtensionRenderer : EntryRenderer
    {
        public EntryExtension ExtendedElement => Element as EntryExtension;

        public EntryExtensionRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Builds a new drawable on each call rather than editing the previous one; does nothing
        /// while the native control does not exist yet.
        /// </summary>
        void UpdateBackground(FormsEditText control)
        {
            if (control == null)
                return;

            var shape = new GradientDrawable();
            shape.SetColor(Element.BackgroundColor.ToAndroid());
            shape.SetStroke((int)Context.ToPixels(ExtendedElement.BorderWidth), ExtendedElement.BorderColor.ToAndroid());
            shape.SetCornerRadius(Context.ToPixels(ExtendedElement.BorderRadius));
            control.SetBackground(shape);
        }

        protected override FormsEditText CreateNativeControl()
        {
            var control = base.CreateNativeControl();
            UpdateBackground(control);

            return control;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == EntryExtension.BorderColorProperty.PropertyName ||
                e.PropertyName == EntryExtension.BorderWidthProperty.PropertyName ||
                e.PropertyName == EntryExtension.BorderRadiusProperty.PropertyName)
            {
                UpdateBackground(Control);
            }
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Overridden so that Xamarin's own background color handling does not replace the rounded
        /// shape with a flat color.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            UpdateBackground(Control);
        }
    }
}
