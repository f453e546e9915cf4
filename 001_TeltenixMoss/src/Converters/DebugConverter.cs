/*
 * Passes a bound value through unchanged in both directions, but Convert unboxes it as a bool
 * first, so a null or non-bool value throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    public class DebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
