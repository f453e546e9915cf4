using System;
using System.Globalization;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True shows the element, false hides it while keeping its place in the layout.
            return ((bool)value) ? 1.0 : 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
