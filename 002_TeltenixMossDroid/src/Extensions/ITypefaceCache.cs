namespace Teltenix.Moss.Droid.Extensions
{
    /// <summary>
    /// A cache of loaded typefaces, shared through TypefaceCache.SharedCache.
    /// </summary>
    public interface ITypefaceCache
    {
    }
}
