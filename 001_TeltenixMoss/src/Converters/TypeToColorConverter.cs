/*
 * Maps a MeasureType value to a color read from the application's resource dictionary for
 * Xamarin.Forms bindings, where each of the three handled types has its own resource key.
 */
using Teltenix.Moss.Models;
using System;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    /// <summary>
    /// Convertisseur qui retourne la couleur correspondant a un type de mesure
    /// </summary>
    public class TypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MeasureType)
            {
                switch((MeasureType)value)
                {
                    case MeasureType.Static:
                        return (Color)Application.Current.Resources["StaticColor"];

                    case MeasureType.Dynamic:
                        return (Color)Application.Current.Resources["DynamicColor"];

                    case MeasureType.Posturo:
                        return (Color)Application.Current.Resources["PosturoColor"];
                }
            }

            // Null, values that are not a MeasureType and any enum value not listed above all fall
            // through to white.
            return Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The reverse conversion ignores its input and always yields Static.
            return MeasureType.Static;
        }
    }
}
