/*
 * Maps a bound boolean to CameraState, true to Started and false to Stopped; ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.Converters
{
    public class BoolToCameraStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast means a null or non-bool value throws.
            return ((bool)value) ? CameraState.Started : CameraState.Stopped;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
