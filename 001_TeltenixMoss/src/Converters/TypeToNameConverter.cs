/*
 * Maps a MeasureType value to its translated display name for Xamarin.Forms bindings by passing a
 * per-type key to Traduction.Traduire.
 */
using Teltenix.Moss.Models;
using System;
using Xamarin.Forms;

namespace Teltenix.Moss.Converters
{
    /// <summary>
    /// Convertisseur qui retourne le nom correspondant a un type de mesure avec sa traduction
    /// </summary>
    internal class TypeToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MeasureType)
            {
                switch ((MeasureType)value)
                {
                    case MeasureType.Static:
                        return Traduction.Traduire("statbutton");

                    case MeasureType.Dynamic:
                        return Traduction.Traduire("dynamicbutton");

                    case MeasureType.Posturo:
                        return Traduction.Traduire("posturbutton");
                }
            }

            // Null, other value types and unlisted enum values yield an empty string rather than
            // null.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Whatever text comes back, the reverse conversion always returns Static, so it cannot
            // recover the type from its name.
            return MeasureType.Static;
        }
    }
}
