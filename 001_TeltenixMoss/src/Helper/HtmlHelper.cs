/*
 * Extension that replaces each {key} placeholder in a string with its value, one dictionary entry
 * after another; placeholders with no entry stay as they are.
 */
using System.Collections.Generic;

namespace Teltenix.Moss.Helper
{
    public static class HtmlHelper
    {
        public static string ToGenerateString(this string content, Dictionary<string, string> values)
        {
            foreach (var v in values)
            {
                content = content.Replace("{" + v.Key +"}", v.Value);
            }
            return content;
        }
    }
}
