/*
 * Looks up a resource key in the embedded AppResources resources and returns the string for the
 * current culture. TranslateExtension does this for XAML markup, and Traduction.Traduire does it
 * for code. Both return null when the key is null.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Globalization;

namespace Teltenix.Moss
{
    /// <summary>
    /// Lets Text be set as the element's content in XAML, not only as an attribute.
    /// </summary>
    [Xamarin.Forms.ContentProperty("Text")]
    public class TranslateExtension : Xamarin.Forms.Xaml.IMarkupExtension
    {
        const string ResourceId = "Teltenix.Moss.Resx.AppResources";

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;

            var ci = CultureInfo.CurrentCulture;
            // A new ResourceManager is built on each call. GetString returns null when the key is
            // not found.
            var rm = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            return rm.GetString(Text, ci);
        }
    }

    public static class Traduction
    {
        const string ResourceId = "Teltenix.Moss.Resx.AppResources";

        public static string Traduire(string key)
        {
            if (key == null)
                return null;

            var ci = CultureInfo.CurrentCulture;
            var rm = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            return rm.GetString(key, ci);
        }

    }
}
