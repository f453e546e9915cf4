/*
 * Holds one process-wide ITypefaceCache and creates a DefaultTypefaceCache on first read.
 * Assigning a new cache first purges the current one, but only when its exact type is
 * DefaultTypefaceCache, so subclasses are not purged.
 */
using Android.Content.Res;
using Android.Graphics;


namespace Teltenix.Moss.Droid.Extensions
{
    public static class TypefaceCache
    {
        private static ITypefaceCache sharedCache;
        public static ITypefaceCache SharedCache
        {
            get
            {
                if (sharedCache == null)
                {
                    sharedCache = new DefaultTypefaceCache();
                }
                return sharedCache;
            }
            set
            {
                if (sharedCache != null && sharedCache.GetType() == typeof(DefaultTypefaceCache))
                {
                    ((DefaultTypefaceCache)sharedCache).PurgeCache();
                }
                sharedCache = value;
            }
        }
       
    }
}
