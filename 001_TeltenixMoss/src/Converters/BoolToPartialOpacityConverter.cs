using System;
using System.Globalization;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    public class BoolToPartialOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // False only dims the element, so a disabled button stays visible.
            return ((bool)value) ? 1.0 : 0.4;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
