/*
 * Value converter for bindings that shows strings in upper case and hands edited text back as
 * typed, without restoring its original casing. Null or non-string values yield an empty string.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace GalvaFen.Converters
{
    public class UppercaseConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string originalText = "";

            if (value is string validString)
            {
                // Uses invariant rules, so the passed culture is ignored.
                originalText = validString.ToUpperInvariant();
            }

            return originalText;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string output = "";
            if (value is string curValue)
            {
                output = curValue;
            }
            return output;
        }
    }
}
