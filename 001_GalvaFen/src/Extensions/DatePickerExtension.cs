/*
 * Adds three bindable border settings to a date picker. Each CLR property only reads and writes
 * its BindableProperty through GetValue and SetValue, so XAML bindings, styles and code all share
 * the same stored value.
 */
using Xamarin.Forms;

namespace GalvaFen.Extensions
{
    /// <summary>
    /// DatePicker with a rounded border; the platform renderer draws BorderColor, BorderWidth and
    /// BorderRadius.
    /// </summary>
    public class DatePickerExtension : DatePicker
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(DatePickerExtension), Color.Default);

        /// <summary>
        /// The default is written 0.0 rather than 0 because BindableProperty.Create rejects a
        /// default whose type differs from the declared double. When left unset, both width and
        /// radius are zero.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(DatePickerExtension), 0.0);

        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(DatePickerExtension), 0.0);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
    }
}
