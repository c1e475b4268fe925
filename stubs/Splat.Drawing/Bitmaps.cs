// Stand-in for the platform-neutral part of Splat.Drawing (not served): the bitmap abstraction and
// the lookup of the loader that the program registers.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Splat
{
    /// <summary>
    /// A decoded image of whatever platform loaded it.
    /// </summary>
    public interface IBitmap
    {
    }

    public interface IBitmapLoader
    {
        Task<IBitmap> Load(Stream sourceStream, float? desiredWidth, float? desiredHeight);
    }

    public static class BitmapLoader
    {
        /// <summary>
        /// The IBitmapLoader registered with the locator; having none registered is an error.
        /// </summary>
        public static IBitmapLoader Current =>
            Locator.Current.GetService<IBitmapLoader>()
            ?? throw new InvalidOperationException("No IBitmapLoader is registered with Splat's locator");
    }
}
