using System.Collections.Generic;
using Android.Graphics;

namespace Teltenix.Moss.Droid.Extensions
{
    /// <summary>
    /// Keeps typefaces by name until PurgeCache empties it.
    /// </summary>
    public class DefaultTypefaceCache : ITypefaceCache
    {
        private readonly Dictionary<string, Typeface> _cache = new Dictionary<string, Typeface>();

        public void PurgeCache()
        {
            _cache.Clear();
        }
    }
}
