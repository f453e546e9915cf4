/*
 * Draws a square, zoomable picture of a grid of values taken from a BoardBytesSource frame. On
 * each paint, the frame's matrix is upsampled by repeated bilinear passes and fitted into a
 * centred square, and each cell above a threshold is painted with a colour from a 256-entry
 * palette that the constructor builds. An overlay then goes on top, chosen by MeasureType:
 * centre-point trajectories across frames, a single centre disk, or left, right and overall
 * centres. Pan, pinch and double-tap gestures edit the shared matrix _m that the paint handler
 * applies, and they act only while TapOK is "True". Setting IsRegisteringPhoto makes the next
 * paint reset the view and save a JPEG snapshot, whose file name is reported through Filename.
 */
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using PCLStorage;
using System;
using SkiaSharp;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Canvas view whose IDisposable implementation only detaches the paint handler; the gesture
    /// recognizers added in the constructor stay attached.
    /// </summary>
    public class BoardPreviewBase : SKCanvasView, IDisposable
    {
        /// <summary>
        /// Plain field rather than a bindable property, so changing it does not redraw by itself;
        /// the new overlay appears at the next paint.
        /// </summary>
        public MeasureType MeasureType;
        /// <summary>
        /// Canvas of the surface being painted, taken from the event arguments again on every
        /// paint.
        /// </summary>
        private SKCanvas _canvas;
        /// <summary>
        /// When true, the paint handler draws three dashed horizontal guides; a photo registration
        /// sets it back to false before they would be drawn.
        /// </summary>
        public static readonly BindableProperty DisplayLineHelperProperty = BindableProperty.Create(propertyName: "DisplayLineHelper",
            returnType: typeof(bool), declaringType: typeof(BoardPreviewBase), defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Changing this calls Refresh, which invalidates the surface once; nothing in this class
        /// reads the number itself.
        /// </summary>
        public static readonly BindableProperty RefreshFrequencyInMsProperty = BindableProperty.Create(propertyName: "RefreshFrequencyInMs",
    returnType: typeof(int), declaringType: typeof(BoardPreviewBase), defaultValue: 40,
    defaultBindingMode: BindingMode.TwoWay, propertyChanged: RefreshFrequencyInMsChanged);

        /// <summary>
        /// Setting a new source calls Refresh, so the view repaints with that source's current
        /// frame.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(propertyName: "Source",
    returnType: typeof(BoardBytesSource), declaringType: typeof(BoardPreviewBase), defaultValue: null,
    defaultBindingMode: BindingMode.TwoWay, propertyChanged: SourceChanged);

        public bool DisplayLineHelper
        {
            get { return (bool)GetValue(DisplayLineHelperProperty); }
            set { SetValue(DisplayLineHelperProperty, value); }
        }

        /// <summary>
        /// fréquence d'affichage de la carte en millisecondes
        /// </summary>
        public int RefreshFrequencyInMs
        {
            get { return (int)GetValue(RefreshFrequencyInMsProperty); }
            set { SetValue(RefreshFrequencyInMsProperty, value); }
        }

        public BoardBytesSource Source
        {
            get { return (BoardBytesSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }


        /// <summary>
        /// Read at paint time: it swaps the interpolation setting, resets the zoom and triggers
        /// SavePicture.
        /// </summary>
        public static readonly BindableProperty IsRegisteringPhotoProperty = BindableProperty.Create(
            "IsRegisteringPhoto", typeof(bool),
            typeof(BoardPreviewBase),
            false,
            BindingMode.TwoWay,
            propertyChanged: IsRegisteringPhotoChanged);

        /// <summary>
        /// Does nothing, so setting the flag does not invalidate the surface; the capture happens
        /// at whatever paint comes next.
        /// </summary>
        private static void IsRegisteringPhotoChanged(
          BindableObject bindable, object oldValue, object newValue)
        {
        }

        public bool IsRegisteringPhoto
        {
            get { return (bool)GetValue(IsRegisteringPhotoProperty); }
            set { SetValue(IsRegisteringPhotoProperty, value); }
        }

        /// <summary>
        /// Written by SavePicture: the saved JPEG's name on success, or "Annuler" when no folder
        /// path is returned.
        /// </summary>
        public static readonly BindableProperty FilenameProperty = BindableProperty.Create(
        "FilenameProperty", typeof(string),
        typeof(BoardPreviewBase),
        null,
        BindingMode.TwoWay);

        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set { SetValue(FilenameProperty, value); }
        }

        /// <summary>
        /// Paint handler hooked in the constructor. With no Source it returns before Clear, so the
        /// previous picture stays on screen, while a Source with no current frame returns after
        /// Clear and leaves the surface blank.
        /// </summary>
        public virtual void BoardPreview_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (Source == null)
            {
                return;
            }
            // A capture starts from the identity matrix, so the snapshot shows the whole board
            // unpanned and unzoomed, and the guides are skipped for this paint.
            if(IsRegisteringPhoto){DisplayLineHelper = false;
                _m = SKMatrix.MakeIdentity();
            }
            var info = e.Info;
            var surface = e.Surface;

            _canvas = surface.Canvas;

            _canvas.Clear();
            // Everything drawn below goes through the user's pan and zoom matrix, including the
            // square fit computed next.
            _canvas.SetMatrix(_m);

            var decalagex = 0;
            var decalagey = 0;
            int largeurbitmap = info.Width;
            int hauteurbitmap = info.Height;
            // Fits the largest centred square into the surface. A 1000x600 surface gives decalagex
            // = 200 and a 600 px side, a 600x1000 surface gives decalagey = 200, and a square
            // surface keeps both offsets at 0.
            if (largeurbitmap > hauteurbitmap)
            {
                decalagex = (int)((largeurbitmap - hauteurbitmap) / 2.0);
                largeurbitmap = hauteurbitmap;
            }
            if (largeurbitmap < hauteurbitmap)
            {
                decalagey = (int)((hauteurbitmap - largeurbitmap) / 2.0);
                hauteurbitmap = largeurbitmap;
            }
            // Keeps the square's side for the pinch handler, which ignores gestures while this is
            // still 0, that is until a paint has got this far.
            largeurbitmappression = largeurbitmap;

            using var paint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 5,
                Color = Color.FromRgb(0, 0, 255).ToSKColor()
            };

            var frame = Source.CurrentFrame;
            if (frame == null)
                return;

            var matrice = frame.Data;
            // Number of upsampling passes read from the app settings, with a separate setting
            // while a photo is being recorded.
            var nbinterpol = App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsTreel;
            if (IsRegisteringPhoto)
            {
                nbinterpol = App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsRecStatic;
            }

            // Each pass calls ResizeBilinearGray2D with factors 2 and 2 and feeds its result to
            // the next pass; with 0 passes, the raw frame matrix is drawn.
            for (int i = 0; i < nbinterpol; i++)
            {
                matrice = BoardBytesSource.ResizeBilinearGray2D(matrice, 2, 2);
            }

            // Guides sit at 70%, 80% and 90% of the square's height and span its full width, in
            // semi-transparent dim gray.
            if (DisplayLineHelper)
            {
                paint.Color = SKColors.DimGray.WithAlpha(110);
                {
                    // Dashes of 10 units on and 10 off with a phase of 20; the inner braces end
                    // the dash effect's lifetime after PathEffect has been cleared.
                    using var dash = SKPathEffect.CreateDash(new float[] { 10, 10 }, 20);
                    paint.PathEffect = dash;
                    _canvas.DrawLine(decalagex, Convert.ToSingle((hauteurbitmap * 0.7) + decalagey), largeurbitmap + decalagex, Convert.ToSingle((hauteurbitmap * 0.7) + decalagey), paint);
                    _canvas.DrawLine(decalagex, Convert.ToSingle((hauteurbitmap * 0.8) + decalagey), largeurbitmap + decalagex, Convert.ToSingle((hauteurbitmap * 0.8) + decalagey), paint);
                    _canvas.DrawLine(decalagex, Convert.ToSingle((hauteurbitmap * 0.9) + decalagey), largeurbitmap + decalagex, Convert.ToSingle((hauteurbitmap * 0.9) + decalagey), paint);
                    // Cleared so the cells and overlays drawn later use solid strokes.
                    paint.PathEffect = null;
                }

            }
            // Cell size comes from the row count of the upsampled matrix: a 600 px side and 48
            // rows give 12.5 px. It is used as the stroke width so each point fills its cell, and
            // as the horizontal step too.
            var smallerpointsize = Convert.ToSingle(hauteurbitmap) / matrice.GetLength(0);
            var smallerlinesize = smallerpointsize;
            // Marker radius grows with the number of passes: 12.5 px cells and 2 passes give 25
            // px. With 0 passes it falls back to one cell, so it never becomes zero.
            var tickpointsize = smallerpointsize * nbinterpol;
            if (nbinterpol == 0)
                tickpointsize = smallerpointsize;
            paint.StrokeWidth = smallerpointsize;

            float x = 0;
            float y = 0;
            // Walks the matrix row by row: y moves down one cell per row, and x restarts at 0 for
            // each row.
            for (int ej = 0; ej < matrice.GetLength(0); ej++)
            {
                x = 0;
                for (int i = 0; i < matrice.GetLength(1); i++)
                {
                    // Cells at or below _seuilMin are not drawn and keep the cleared background.
                    if (matrice[ej, i] > _seuilMin)
                    {
                        // Colours from the value minus the threshold: a value of 130 becomes 120,
                        // which GetIndexPalette maps to slot 63.
                        paint.Color = DefineColorMeth2((byte)((Convert.ToDouble(matrice[ej, i]) - _seuilMin)));
                        _canvas.DrawPoint(x + decalagex, y + decalagey, paint);
                    }
                    x = x + smallerpointsize;
                }
                y = y + smallerpointsize;
            }
            
            // Overlays are drawn in solid dim gray with round caps, on top of the cells.
            paint.StrokeWidth = smallerlinesize;
            paint.Style = SKPaintStyle.Fill;
            paint.Color = SKColors.DimGray;
            paint.StrokeCap = SKStrokeCap.Round;


            // Trajectory mode joins the centre point of consecutive frames, then the left and
            // right centres in a second pass. Pairs start at indices 1 and 2, so the frame at
            // index 0 never starts a segment.
            if (MeasureType == MeasureType.Posturo)
            {
                paint.StrokeWidth = smallerlinesize;
                // With a positive CurrentPosition, only frames before that index are joined, so
                // the path grows as playback advances; otherwise the else branch joins every
                // stored frame.
                if (Source.CurrentPosition > 0)
                {
                    for (int i = 2; i < Source.CurrentPosition; i++)
                    {
                        // The start point of each segment must be above 5 on both axes. Frames
                        // without a measured centre, or missing ones, therefore break the path
                        // instead of pulling a line to the corner.
                        if (Source.Frames[i] != null && Source.Frames[i - 1] != null && Source.Frames[i - 1].CGX > 5 && Source.Frames[i - 1].CGY > 5)
                        {
                            // Coordinates are shifted by 2 before Cordist and scaled by the raw
                            // frame's NbCol and NbLigne, not by the upsampled matrix size. Only
                            // the segment's start point is checked against 5, so the end point may
                            // lie anywhere.
                            _canvas.DrawLine(Cordist(Source.Frames[i - 1].CGX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i - 1].CGY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                Cordist(Source.Frames[i].CGX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i].CGY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                paint);
                        }
                    }
                    // Left and right tracks are checked apart, so a frame missing one side still
                    // draws the other.
                    for (int i = 2; i < Source.CurrentPosition; i++)
                    {
                        if (Source.Frames[i] != null && Source.Frames[i - 1] != null && Source.Frames[i - 1].CGLeftX > 5 && Source.Frames[i - 1].CGLeftY > 5)
                        {
                            _canvas.DrawLine(Cordist(Source.Frames[i - 1].CGLeftX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i - 1].CGLeftY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                Cordist(Source.Frames[i].CGLeftX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i].CGLeftY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                paint);
                        }
                        if (Source.Frames[i] != null && Source.Frames[i - 1] != null && Source.Frames[i - 1].CGRightX > 5 && Source.Frames[i - 1].CGRightY > 5)
                        {
                            _canvas.DrawLine(Cordist(Source.Frames[i - 1].CGRightX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                            Cordist(Source.Frames[i - 1].CGRightY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                            Cordist(Source.Frames[i].CGRightX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                            Cordist(Source.Frames[i].CGRightY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                            paint);
                        }
                    }
                }
                else
                {
                    // Reached when CurrentPosition is 0 or less: the whole recording is drawn,
                    // with the same per-segment rules as above.
                    paint.StrokeWidth = smallerlinesize;

                    for (int i = 2; i < Source.Frames.Count; i++)
                    {
                        if (Source.Frames[i] != null && Source.Frames[i - 1] != null && Source.Frames[i - 1].CGX > 5 && Source.Frames[i - 1].CGY > 5)
                        {
                            _canvas.DrawLine(Cordist(Source.Frames[i - 1].CGX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i - 1].CGY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                Cordist(Source.Frames[i].CGX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i].CGY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                paint);
                        }
                    }
                    for (int i = 2; i < Source.Frames.Count; i++)
                    {
                        if (Source.Frames[i] != null && Source.Frames[i - 1] != null && Source.Frames[i - 1].CGLeftX > 5 && Source.Frames[i - 1].CGLeftY > 5)
                        {
                            _canvas.DrawLine(Cordist(Source.Frames[i - 1].CGLeftX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i - 1].CGLeftY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                Cordist(Source.Frames[i].CGLeftX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                                Cordist(Source.Frames[i].CGLeftY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                                paint);
                        }
                        if (Source.Frames[i] != null && Source.Frames[i - 1] != null && Source.Frames[i - 1].CGRightX > 5 && Source.Frames[i - 1].CGRightY > 5)
                        {
                            _canvas.DrawLine(Cordist(Source.Frames[i - 1].CGRightX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                            Cordist(Source.Frames[i - 1].CGRightY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                            Cordist(Source.Frames[i].CGRightX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                            Cordist(Source.Frames[i].CGRightY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                            paint);
                        }
                    }
                }

            }
            else
               if (MeasureType == MeasureType.Dynamic)
            {
                // Dynamic mode shows only the current frame's centre, as a filled disk whose
                // radius is tickpointsize, and only when both coordinates exceed 5 and MaxValue
                // exceeds 1.
                if (frame.CGX > 5 && frame.CGY > 5 && frame.MaxValue > 1)
                {
                    paint.StrokeWidth = tickpointsize;
                    _canvas.DrawCircle(Cordist(frame.CGX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex, Cordist(frame.CGY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey, paint.StrokeWidth, paint);
                }
            }
            else
            {
                // Any other mode draws the left and right centres as disks joined by a line; here
                // each of the four coordinates must only exceed 1.
                if (frame.CGLeftX > 1 && frame.CGLeftY > 1 && frame.CGRightX > 1 && frame.CGRightY > 1)
                {
                    paint.StrokeWidth = tickpointsize;
                    _canvas.DrawCircle(Cordist(frame.CGLeftX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex, Cordist(frame.CGLeftY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey, paint.StrokeWidth, paint);
                    _canvas.DrawCircle(Cordist(frame.CGRightX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex, Cordist(frame.CGRightY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey, paint.StrokeWidth, paint);
                    paint.StrokeWidth = smallerlinesize;
                    _canvas.DrawLine(Cordist(frame.CGLeftX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                        Cordist(frame.CGLeftY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                        Cordist(frame.CGRightX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex,
                        Cordist(frame.CGRightY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey,
                        paint);
                }
                // The overall centre is drawn independently of the left and right pair, with the
                // same threshold of 1.
                if (frame.CGX > 1 && frame.CGY > 1 && frame.MaxValue > 1)
                {
                    paint.StrokeWidth = tickpointsize;
                    _canvas.DrawCircle(Cordist(frame.CGX - 2, largeurbitmap, nbinterpol, frame.NbCol) + decalagex, Cordist(frame.CGY - 2, largeurbitmap, nbinterpol, frame.NbLigne) + decalagey, paint.StrokeWidth, paint);
                }

            }
            // Runs after all drawing, so the snapshot holds the finished frame; SavePicture is not
            // awaited, and the paint handler returns at its first await.
            if (IsRegisteringPhoto)
            {
                SavePicture(e.Surface);
            }
        }

        /// <summary>
        /// Maps a coordinate on a 0..4000 scale to pixels, with a correction that grows with
        /// distance from the centre at 2000. For v = 1950, a 600 px side and 2 passes: 2000 / 4000
        /// * 600 = 300, minus 0.003 * 50 = 0.15, which truncates to 299. With 0 passes or fewer, no
        /// correction applies.
        /// </summary>
        private int Cordist(int valeursource, int LargeurDuBitmap, int nbinterpol)
        {
            //Compense distortion spatiale
            double distortion = 0;
            if (nbinterpol == 1)
            {
                distortion = 0.001;
            }
            if (nbinterpol == 2)
            {
                distortion = 0.003;
            }
            if (nbinterpol > 2)
            {
                distortion = 0.0060;
            }
            int max =  4000;
            var centre = max / 2.0;
            return ((int)((valeursource + 50) / Convert.ToDouble(max) * LargeurDuBitmap - distortion * (centre - valeursource)));
        }


        /// <summary>
        /// Overload used by the paint handler: it maps a position in raw grid units to pixels and
        /// then stretches it outward from the origin by 3%, 3.5% or 4% according to the number of
        /// passes.
        /// </summary>
        private float Cordist(double valeursource, int LargeurDuBitmap, int nbinterpol, int taillemat)
        {
            //Compense distortion spatiale
            double distortion = 0;
            if (nbinterpol == 1)
            {
                distortion = 0.03;
            }
            if (nbinterpol == 2)
            {
                distortion = 0.035;
            }
            if (nbinterpol >= 3)
            {
                distortion = 0.04;
            }

            // For v = 16, taillemat = 32, a 600 px side and 2 passes: 16 / 32 * 600 = 300, then
            // 300 * 1.035 = 310.5. Since the division is done in double, a zero taillemat gives
            // infinity or NaN instead of throwing.
            var positionrelative = (valeursource / taillemat) * LargeurDuBitmap;
            return ((float)(positionrelative + distortion * positionrelative));
        }

        /// <summary>
        /// The value is truncated to a byte and then looked up through GetIndexPalette, so the
        /// result is always one of palette slots 0 to 100.
        /// </summary>
        public SKColor DefineColorMeth2(double valcoul)
        {
            var indexcouleur = GetIndexPalette((Byte)valcoul);
            return PaletteCouleurs[indexcouleur];
        }

        /// <summary>
        /// Piecewise map from 0..255 onto slots 0..100 with no gaps: 0–5 map to themselves and 6–85
        /// take two values per slot, up to 45. Then 86–95 take one value per slot (46–55), and
        /// above 95 the bands alternate between 3 and 4 values per slot, ending with 255 mapping to
        /// 100. The ranges do not overlap, so exactly one branch assigns the result.
        /// </summary>
        public Byte GetIndexPalette(Byte Valnum)
        {
            Byte SKColorIndex=0;
            if (Valnum <= 5)
            {
                SKColorIndex = Valnum;
            }
            if (Valnum >= 6 && Valnum <= 85)
            {
                SKColorIndex = (Byte)(6 + Math.Floor((double)(Valnum - 6) / 2));
            }
            if (Valnum >= 86 && Valnum <= 95)
            {
                SKColorIndex = (Byte)(Valnum - 40);
            }
            if (Valnum >= 96 && Valnum <= 110)
            {
                SKColorIndex = (Byte)(56 + Math.Floor((double)(Valnum - 96) / 3));
            }
            if (Valnum >= 111 && Valnum <= 130)
            {
                SKColorIndex = (Byte)(61 + Math.Floor((double)(Valnum - 111) / 4));
            }
            if (Valnum >= 131 && Valnum <= 145)
            {
                SKColorIndex = (Byte)(66 + Math.Floor((double)(Valnum - 131) / 3));
            }
            if (Valnum >= 146 && Valnum <= 165)
            {
                SKColorIndex = (Byte)(71 + Math.Floor((double)(Valnum - 146) / 4));
            }
            if (Valnum >= 166 && Valnum <= 180)
            {
                SKColorIndex = (Byte)(76 + Math.Floor((double)(Valnum - 166) / 3));
            }
            if (Valnum >= 181 && Valnum <= 200)
            {
                SKColorIndex = (Byte)(81 + Math.Floor((double)(Valnum - 181) / 4));
            }
            if (Valnum >= 201 && Valnum <= 215)
            {
                SKColorIndex = (Byte)(86 + Math.Floor((double)(Valnum - 201) / 3));
            }
            // 216 maps to 91 and 255 maps to 91 + floor(39 / 4) = 100, which is the last slot
            // GenerePalette fills.
            if (Valnum >= 216)
            {
                SKColorIndex = (Byte)(91 + Math.Floor((double)(Valnum - 216) / 4));
            }
            return SKColorIndex;
        }
        /// <summary>
        /// Hue-wheel colour in which the input is reversed (255 - hue), then split into 60-wide
        /// sectors with f as the fraction inside the sector. The channels are built from _v (255),
        /// _p (0), the falling v and the rising t, with alpha _transparbar. Infinite input gives
        /// opaque white.
        /// </summary>
        public SKColor DefineColor(double hue)
        {
            if (!Double.IsInfinity(hue))
            {
                hue = 255 - hue;
                var sector = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
                var f = hue / 60 - Math.Floor(hue / 60);
                // For hue 195: 255 - 195 = 60, so sector 1 with f = 0, v = 255 and t = 0, which
                // yields RGB (255, 255, 0).
                var v = Convert.ToByte(255 * (1 - f));
                var t = Convert.ToByte(255 * f);

                if (sector == 0)
                {
                    return (Color.FromRgba(_v, t, _p, _transparbar).ToSKColor());
                }
                if (sector == 1)
                {
                    return (Color.FromRgba(v, _v, _p, _transparbar).ToSKColor());
                }
                if (sector == 2)
                {
                    return (Color.FromRgba(_p, _v, t, _transparbar).ToSKColor());
                }
                if (sector == 3)
                {
                    return (Color.FromRgba(_p, v, _v, _transparbar).ToSKColor());
                }
                if (sector == 4)
                {
                    return (Color.FromRgba(t, _p, _v, _transparbar).ToSKColor());
                }
                else
                {
                    return (Color.FromRgba(_v, _p, v, _transparbar).ToSKColor());
                }

            }
            else
            {
                return (Color.FromRgba(255, 255, 255, 255).ToSKColor());
            }
        }
        /// <summary>
        /// Blends two colours channel by channel at a percentage: a red going from 0 to 255 at 40%
        /// gives 102. Alpha is dropped, and the result is always opaque.
        /// </summary>
        private SKColor DegradeCouleur(SKColor CouleurDeb, SKColor CouleurFin, int Pourcentage)
        {
            // Math.Round uses round-half-to-even by default, so a step landing exactly on .5
            // rounds to the even neighbour.
            byte R = (Byte)(CouleurDeb.Red + Math.Round((double)(CouleurFin.Red - CouleurDeb.Red) * Pourcentage / 100));
            byte G = (Byte)(CouleurDeb.Green + Math.Round((double)(CouleurFin.Green - CouleurDeb.Green) * Pourcentage / 100));
            byte B = (Byte)(CouleurDeb.Blue + Math.Round((double)(CouleurFin.Blue - CouleurDeb.Blue) * Pourcentage / 100));
            return new SKColor(R, G, B);
        }

        /// <summary>
        /// Builds the lookup table from 20 gradients. Each loop of 100 steps moves tabindex on
        /// every 20 steps, so one slot keeps the colours at 20, 40, 60, 80 and 100%. Slots 1..100
        /// get filled, and slot 0 stays at its default.
        /// </summary>
        private SKColor[] GenerePalette()

        {
            // Slots above 100 keep the default colour, and none is reached, because
            // GetIndexPalette never returns more than 100.
            SKColor[] tabcol = new SKColor[256];
            int tabindex = 1;
            int stepsPerSlot = 20;
            // Gradient k writes to slots 5k-4 through 5k; steps that do not end a slot are
            // overwritten by the next step. The constants go through SKColor's packed uint
            // constructor, but DegradeCouleur keeps only their red, green and blue channels.
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(85), new SKColor(255), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(255), new SKColor(24831), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(24831), new SKColor(37068), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(37068), new SKColor(6316287), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(6316287), new SKColor(11184895), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(11184895), new SKColor(5621162), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(5621162), new SKColor(49168), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(49168), new SKColor(53280), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(53280), new SKColor(5629781), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(5629781), new SKColor(65280), i);
                // 0x00FF00
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(65280), new SKColor(11206570), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(11206570), new SKColor(13958997), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(13958997), new SKColor(16776960), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }

            }
            for (int i = 1; i <= 100; i += 1)
            {
                // Start and end colours are the same, so slots 66 to 70 all get that one colour.
                tabcol[tabindex] =  DegradeCouleur(new SKColor(16776960), new SKColor(16776960), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(16776960), new SKColor(16765952), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }

            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(16765952), new SKColor(16755200), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }

            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(16755200), new SKColor(16748544), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }

            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] =  DegradeCouleur(new SKColor(16748544), new SKColor(16737536), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }

            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(16737536), new SKColor(14495744), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }

            }
            for (int i = 1; i <= 100; i += 1)
            {
                tabcol[tabindex] = DegradeCouleur(new SKColor(14495744), new SKColor(16711680), i);
                if (i % stepsPerSlot == 0)
                {
                    tabindex += 1;
                }
            }

            // By this point tabindex is 101, after 20 gradients of 5 slots each.
            return tabcol;
        }

        /// <summary>
        /// Built once in the constructor and indexed by DefineColorMeth2; it is a public array, so
        /// entries replaced from outside change later paints.
        /// </summary>
        public SKColor[] PaletteCouleurs;

        /// <summary>
        /// Cells whose value is not above this are skipped, and the colour index is computed from
        /// the value minus this threshold.
        /// </summary>
        private byte _seuilMin = 10;
        /// <summary>
        /// Never assigned after this declaration, so DefineColor's low channel is always 0.
        /// </summary>
        private byte _p;
        private byte _transparbar = 255;
        private byte _v = 255;
        /// <summary>
        /// Matrix captured when a pinch starts; every running update rebuilds _m from it.
        /// </summary>
        private SKMatrix _startPinchM = SKMatrix.MakeIdentity();

        /// <summary>
        /// Fixed at 1, so a pan moves the picture by the gesture's raw TotalX and TotalY.
        /// </summary>
        private float _screenScale = 1;
        /// <summary>
        /// Current pan and zoom transform, written by the gesture handlers and a photo capture, and
        /// applied at the start of each paint.
        /// </summary>
        private SKMatrix _m = SKMatrix.MakeIdentity();
        private SKMatrix _startPanM = SKMatrix.MakeIdentity();
        private Point _startPinchAnchor = Point.Zero;
        private float _totalPinchScale = 1;

        /// <summary>
        /// Side of the fitted square from the last paint; it turns the pinch's relative origin into
        /// canvas coordinates.
        /// </summary>
        private int largeurbitmappression;

        /// <summary>
        /// The palette must exist before any paint, since DefineColorMeth2 indexes it.
        /// </summary>
        public BoardPreviewBase()
        {
            PaletteCouleurs = GenerePalette();
             // Source is still null here, so Refresh invalidates the surface and then swallows the
             // null reference from Source.CurrentPosition.
             Refresh();
            PaintSurface += BoardPreview_PaintSurface;
            var tapGesture = new TapGestureRecognizer();
            tapGesture.NumberOfTapsRequired = 2;
            tapGesture.Tapped += TapGesture_Tapped;
            GestureRecognizers.Add(tapGesture);
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += PinchGesture_PinchUpdated;
            GestureRecognizers.Add(pinchGesture);
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += PanGesture_PanUpdated;
            GestureRecognizers.Add(panGesture);
        }
        /// <summary>
        /// Pan keeps the start matrix and rebuilds _m from it on each update, because TotalX and
        /// TotalY are cumulative since the gesture began; composing with the current matrix would
        /// add each offset again.
        /// </summary>
        public void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (TapOK == "True")
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Running:
                        var diffX = (float)(e.TotalX) * _screenScale;
                        var diffY = (float)(e.TotalY) * _screenScale;
                        var translation = SKMatrix.MakeTranslation(diffX, diffY);
                        // Concat stores translation times _startPanM in _m, so the drag is applied
                        // after the transform that was in place at the start.
                        SKMatrix.Concat(ref _m, ref translation, ref _startPanM);
                        InvalidateSurface();
                        break;
                    case GestureStatus.Completed:
                        break;
                    // Completed leaves _m as the last running update set it, so the panned view
                    // persists.
                    case GestureStatus.Started:
                        // Store the current translation
                        _startPanM = _m;

                        break;
                }

            }
        }

        /// <summary>
        /// A double tap puts the view back to no pan and no zoom.
        /// </summary>
        public void TapGesture_Tapped(object sender, EventArgs e)
        {
            if (TapOK == "True")
            {
                _m = SKMatrix.MakeIdentity();
                InvalidateSurface();
            }
        }

        /// <summary>
        /// Pinch zooms about the gesture's origin, which is given relative to the view and is
        /// scaled here by the square's side without the centring offsets. An origin of (0.5, 0.5)
        /// with a 600 px side anchors at (300, 300).
        /// </summary>
        public void PinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs puea)
        {
            if (TapOK == "True")
            {
                if (largeurbitmappression != 0)
                {
                    var screenPinchAnchor = new Point(puea.ScaleOrigin.X * largeurbitmappression, puea.ScaleOrigin.Y * largeurbitmappression);

                    switch (puea.Status)
                    {
                        // Restarting the total scale at 1 makes the running updates measure zoom
                        // from this gesture's start.
                        case GestureStatus.Started:
                            // Store the current matrix
                            _startPinchM = _m;

                            // And the screen coordinates of the pinch gesture
                            _startPinchAnchor = screenPinchAnchor;

                            // Zero the total pinch scale tracker
                            _totalPinchScale = 1;

                            break;

                        case GestureStatus.Running:
                            // Each update multiplies the total by its incremental Scale, and _m is
                            // rebuilt as a scale about the current update's anchor, applied after
                            // the start matrix. Completed and other statuses are not handled, so
                            // the last zoom stays.
                            _totalPinchScale *= (float)puea.Scale;
                            // Get the SKMatrix describing the scale applied
                            // to get an intermediate display matrix
                            var M = SKMatrix.MakeScale(_totalPinchScale, _totalPinchScale,
                                                       (float)screenPinchAnchor.X, (float)screenPinchAnchor.Y);

                            // Concatenate with start matrix
                            SKMatrix.Concat(ref _m, ref M, ref _startPinchM);
                            InvalidateSurface();
                            break;
                    }}

            }
        }
        /// <inheritdoc />
        public void Dispose()
        {
            // Only the paint handler is detached.
            PaintSurface -= BoardPreview_PaintSurface;
        }
        /// <summary>
        /// Returns false while the source has a positive CurrentPosition, and true otherwise,
        /// including when Source is null or reading it throws. The callers in this class ignore the
        /// result.
        /// </summary>
        public bool Refresh()
        { 
            try
            {
                InvalidateSurface();
                if (Source.CurrentPosition > 0)
                    return false;
            }
            catch (Exception)
            {
            }
            return true;
        }
         async void SavePicture(SKSurface surface)
        {
            // These two steps run before the first await, so the surface is snapshotted and
            // encoded as a JPEG at quality 95 while the paint handler is still running.
            using var image = surface.Snapshot();
            using var jpgImageStream = image.Encode(SKEncodedImageFormat.Jpeg, 95);
            var filename = "Board" + Guid.NewGuid().ToString() + ".jpg";
            var folder = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
            // The recording flag is cleared only on this path, so after an empty folder path it
            // stays set, and each following paint resets the view and tries to save again.
            if (folder != "")
            {
                // Cleared before the file is written, and this again invalidates nothing by
                // itself.
                IsRegisteringPhoto = false;
                // Creates a file with a GUID-based name in the folder, replacing any existing file
                // of that name, and copies the encoded bytes into it.
                using (var targetStream = await (await (await FileSystem.Current.GetFolderFromPathAsync(folder))
                    .CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting)).OpenAsync(FileAccess.ReadAndWrite))
                {
                    jpgImageStream.SaveTo(targetStream);
                }
                Filename = filename;
            }
            else
            {
                // Marker text written into Filename when no folder path is returned.
                Filename = "Annuler";
            }
        }

        /// <summary>
        /// Refresh stands in for a repaint after the value changes.
        /// </summary>
        private static void RefreshFrequencyInMsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var preview = (BoardPreviewBase)bindable;
            preview.Refresh();
        }

        private static void SourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var preview = (BoardPreviewBase)bindable;
            preview.Refresh();
        }

        /// <summary>
        /// Compared with the exact text "True"; any other string, "true" included, makes the pan,
        /// pinch and double-tap handlers do nothing.
        /// </summary>
        public string TapOK
        {
            get { return (string)GetValue(TapOKProperty); }
            set { SetValue(TapOKProperty, value); }
        }
        /// <summary>
        /// Defaults to "True", so gestures are active until a binding changes the value.
        /// </summary>
        public static readonly BindableProperty TapOKProperty = BindableProperty.Create("TapOK", typeof(string), typeof(string), "True", BindingMode.TwoWay);

    }
}
