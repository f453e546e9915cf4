/*
 * Negates a bool in both directions, so a two-way binding can show a flag in its inverse form and
 * write it back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the value is null or not a bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
