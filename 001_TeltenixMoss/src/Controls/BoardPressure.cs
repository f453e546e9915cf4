/*
 * Draws a line graph of the per-frame averages of the bound source onto a SkiaSharp canvas. All
 * four bindable properties share ValueChanged, which only invalidates the surface, so any change
 * leads to one full repaint in BoardPressure_PaintSurface. Each paint clears the canvas, checks
 * the frames and picks the vertical range. It then spaces the frames evenly across the width,
 * joins their values into a path and adds a vertical marker line.
 */
using System.Linq;
using Teltenix.Moss.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Curve of the mean pressure (AverageGraph) of every frame of the source, scaled between
    /// MinValue and MaxValue, with a marker at Position. Unbound limits (MaxValue not above
    /// MinValue) scale from 0 to the highest frame value.
    /// </summary>
    public class BoardPressure : SKCanvasView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source),
            typeof(BoardBytesSource), typeof(BoardPressure), null, propertyChanged: ValueChanged);

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(int), typeof(BoardPressure), 0, propertyChanged: ValueChanged);

        public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue),
            typeof(int), typeof(BoardPressure), 0, propertyChanged: ValueChanged);

        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue),
            typeof(int), typeof(BoardPressure), 0, propertyChanged: ValueChanged);

        public BoardBytesSource Source
        {
            get { return (BoardBytesSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// The paint handler is attached once here, so every InvalidateSurface from ValueChanged
        /// ends in BoardPressure_PaintSurface.
        /// </summary>
        public BoardPressure()
        {
            PaintSurface += BoardPressure_PaintSurface;
        }

        private static void ValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BoardPressure)bindable).InvalidateSurface();
        }

        private void BoardPressure_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            // Clearing comes before the early returns, so a source that cannot be drawn leaves a
            // blank view instead of the previous curve.
            canvas.Clear();
            var frames = Source?.Frames;
            // With a single frame, Count - 1 would be 0 and stepx would divide by zero, so at
            // least two frames are needed.
            if (frames == null || frames.Count < 2)
                return;

            int min = MinValue;
            int max = MaxValue;
            if (max <= min)
            {
                min = 0;
                // Null frames count as 0 here; if every frame is null or peaks at 0, nothing is
                // drawn, which also keeps max - min from being 0 below.
                max = frames.Max(f => f?.MaxValue ?? 0);
                if (max <= 0)
                    return;
            }
            float width = e.Info.Width;
            float height = e.Info.Height;
            // Frames sit at even steps from the left edge to the right edge, e.g. width 300 with 4
            // frames gives stepx 100 and x at 0, 100, 200 and 300.
            float stepx = width / (frames.Count - 1);

            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 3, Color = SKColors.White, IsAntialias = true })
            using (var path = new SKPath())
            {
                // Missing frames break the curve.
                bool started = false;
                for (int i = 0; i < frames.Count; i++)
                {
                    if (frames[i] == null)
                    {
                        // Resetting started makes the next non-null frame begin a new subpath with
                        // MoveTo, leaving a gap where the frame is missing.
                        started = false;
                        continue;
                    }
                    // The y axis is flipped so min sits at the bottom and max at the top, e.g. min
                    // 0, max 200, height 100 and an average of 50 give 100 - 50 * 100 / 200 = 75;
                    // values outside the range are not clamped and fall off the canvas.
                    var y = height - (frames[i].AverageGraph - min) * height / (max - min);
                    if (started)
                        path.LineTo(i * stepx, y);
                    else
                        path.MoveTo(i * stepx, y);
                    started = true;
                }
                canvas.DrawPath(path, paint);

                // The marker is drawn only for a position inside the frame range; the stroke paint
                // is reused after the curve is drawn, with only its colour changed.
                if (Position >= 0 && Position < frames.Count)
                {
                    paint.Color = SKColors.Orange;
                    canvas.DrawLine(Position * stepx, 0, Position * stepx, height, paint);
                }
            }
        }
    }
}
