/*
 * Reads an embedded resource of this assembly by its full manifest name and returns all its text;
 * an unknown name yields a null stream, which StreamReader rejects.
 */
using System.IO;
using System.Reflection;

namespace Teltenix.Moss.Helper
{
    public static class ResourceHelper
    {
        public static string GetStringFromResourceStream(string resourceName)
        {
            var assembly = typeof(ResourceHelper).GetTypeInfo().Assembly;
            var value = string.Empty;
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (var reader = new StreamReader(stream))
                {
                    value = reader.ReadToEnd();
                }
            }
            return value;

        }
    }
}
