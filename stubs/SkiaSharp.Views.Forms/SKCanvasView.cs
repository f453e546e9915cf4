// Stand-in for the SkiaSharp.Views.Forms package (not served here): the members the app calls.
// SKCanvasView paints on an offscreen SkiaSharp raster surface of its laid-out size (Width x Height,
// device-independent units), synchronously on the thread that calls InvalidateSurface, and again when
// it is laid out at a new non-zero size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        readonly object paintLock = new object();
        SKSurface surface;
        SKImageInfo surfaceInfo;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size in pixels of the surface last painted.</summary>
        public SKSize CanvasSize => new SKSize(surfaceInfo.Width, surfaceInfo.Height);

        /// <summary>
        /// Paints now: raises PaintSurface with the surface (kept between paints, made anew when the size
        /// changes). Does nothing while the view has no size yet.
        /// </summary>
        public void InvalidateSurface()
        {
            int width = (int)Math.Round(Width), height = (int)Math.Round(Height);
            if (width <= 0 || height <= 0)
                return;
            lock (paintLock)
            {
                if (surface == null || surfaceInfo.Width != width || surfaceInfo.Height != height)
                {
                    surface?.Dispose();
                    surfaceInfo = new SKImageInfo(width, height);
                    surface = SKSurface.Create(surfaceInfo);
                }
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, surfaceInfo));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
                InvalidateSurface();
        }
    }

    public static class ColorExtensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        static byte ToByte(double component)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
        }
    }
}
