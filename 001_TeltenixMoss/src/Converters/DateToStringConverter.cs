/*
 * Formats a bound DateTime for display, with the time only for today and day, month and time
 * otherwise; any non-DateTime value, null included, gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace Teltenix.Moss.Converters
{
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                var date = ((DateTime)value);
                // Dates on other days print like 03 Mar 09:05, with the month name taken from the
                // current culture.
                if (date.Date == DateTime.Today)
                    return date.ToString("HH:mm");
                else
                    return date.ToString("dd MMM HH:mm");
            }
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
