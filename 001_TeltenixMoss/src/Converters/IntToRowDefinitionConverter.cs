using System;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    /// <summary>
    /// Turns a bound number into a fixed row height for a Grid row definition.
    /// </summary>
    public class IntToRowDefinitionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A double or an int becomes an absolute row height; any other value, null included,
            // is returned unchanged.
            if(value is double || value is int)
            {
                return new GridLength(System.Convert.ToDouble(value), GridUnitType.Absolute);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
