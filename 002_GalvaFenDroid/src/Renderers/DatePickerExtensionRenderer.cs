/*
 * Android renderer for DatePickerExtension that draws the native EditText's background as a
 * GradientDrawable. The drawable combines the element's background color with its border width,
 * border color and corner radius, which are converted from device-independent units to pixels. It
 * is rebuilt when the control is created, when any of the three border properties changes, and
 * whenever a background color update occurs.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using System.ComponentModel;
using GalvaFen.Droid.Renderers;
using GalvaFen.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DatePickerExtension), typeof(DatePickerExtensionRenderer))]
namespace GalvaFen.Droid.Renderers
{
    public class DatePickerExtensionRenderer : DatePickerRenderer
    {
        public DatePickerExtension ExtendedElement => Element as DatePickerExtension;

        public DatePickerExtensionRenderer(Context context) : base(context)
        {
        }

        void UpdateBackground(EditText control)
        {
            // Control is null before CreateNativeControl has run, so property changes arriving
            // earlier are skipped here.
            if (control == null)
                return;

            var shape = new GradientDrawable();
            shape.SetColor(Element.BackgroundColor.ToAndroid());
            shape.SetStroke((int)Context.ToPixels(ExtendedElement.BorderWidth), ExtendedElement.BorderColor.ToAndroid());
            shape.SetCornerRadius(Context.ToPixels(ExtendedElement.BorderRadius));
            control.SetBackground(shape);
        }

        protected override EditText CreateNativeControl()
        {
            var control = base.CreateNativeControl();
            UpdateBackground(control);

            return control;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DatePickerExtension.BorderColorProperty.PropertyName ||
                e.PropertyName == DatePickerExtension.BorderWidthProperty.PropertyName ||
                e.PropertyName == DatePickerExtension.BorderRadiusProperty.PropertyName)
            {
                UpdateBackground(Control);
            }
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Replaces the base behaviour entirely, so a background color change rebuilds the bordered
        /// shape instead of being painted over it.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            UpdateBackground(Control);
        }
    }
}
