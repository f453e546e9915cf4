/*
 * Paints a white rectangle from the left edge whose width follows Position over MaxValue - 1. Both
 * bindable properties share ValueChanged, which invalidates the surface so that
 * BoardProgressBar_PaintSurface repaints from scratch.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Replay progress: a bar filled from the left in proportion to Position over the frame
    /// count (MaxValue), full on the last frame.
    /// </summary>
    public class BoardProgressBar : SKCanvasView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(int), typeof(BoardProgressBar), 0, propertyChanged: ValueChanged);

        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue),
            typeof(int), typeof(BoardProgressBar), 0, propertyChanged: ValueChanged);

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public BoardProgressBar()
        {
            PaintSurface += BoardProgressBar_PaintSurface;
        }

        private static void ValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BoardProgressBar)bindable).InvalidateSurface();
        }

        private void BoardProgressBar_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            // The canvas is cleared before this check, so fewer than two frames, where MaxValue -
            // 1 would be 0 or negative, or a Position of 0 or below leave an empty bar.
            if (MaxValue < 2 || Position <= 0)
                return;

            // Position is capped at the last index and the float cast avoids integer division,
            // e.g. width 200 and MaxValue 5 give 100 for Position 2 and the full 200 for Position
            // 4 or 9.
            var filled = e.Info.Width * (float)System.Math.Min(Position, MaxValue - 1) / (MaxValue - 1);
            using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.White })
            {
                canvas.DrawRect(SKRect.Create(0, 0, filled, e.Info.Height), paint);
            }
        }
    }
}
