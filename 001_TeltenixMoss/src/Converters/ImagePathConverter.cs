/*
 * Maps null to null and any other bound value to an empty string; ConvertBack returns its input as
 * it is.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
