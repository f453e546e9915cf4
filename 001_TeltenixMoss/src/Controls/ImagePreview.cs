using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Teltenix.Moss.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    public class debugtest
    {
        public List<double> listepandataX = new List<double>();
        public List<double> listepandataY = new List<double>();
        public double StartX;
        public double StartY;
    }

    /// <summary>
    /// Draws a stored illustration fitted and centred, then applies one matrix, _m, that pinch, pan
    /// and double tap all rebuild from.
    /// </summary>
    public class ImagePreview : SKCanvasView

    {
        public static readonly BindableProperty DisplayLineHelperProperty =
            BindableProperty.Create(nameof(DisplayLineHelper),
                                    typeof(bool),
                                    typeof(ImagePreview),
                                    defaultValue: false,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty RotateProperty =

            BindableProperty.Create(nameof(RotateProp),
                                    typeof(bool),
                                    typeof(bool),
                                    defaultValue: false,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Gestures act only while TapOK is exactly the string "True". The default enables them,
        /// and any other text, "true" included, disables them.
        /// </summary>
        public static readonly BindableProperty TapOKProperty =

            BindableProperty.Create(nameof(TapOK),
                                    typeof(string),
                                    typeof(string),
                                    defaultValue: "True",
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty FilenameProperty =

            BindableProperty.Create(nameof(Filename),
                                    typeof(string),
                                    typeof(string),
                                    defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay, propertyChanged: ImageFileChanged);

        /// <summary>
        /// Any change of Refresh schedules a redraw two seconds later, whether it becomes true or
        /// false.
        /// </summary>
        public static readonly BindableProperty RefreshProperty =
            BindableProperty.Create(nameof(Refresh),
                                    typeof(bool),
                                    typeof(bool),
                                    defaultValue: false,
                                    defaultBindingMode: BindingMode.OneWay, propertyChanged: ForceRefresh);

        private double currentScale = 1;

        private const double MIN_SCALE = 1;  // Zoom minimal
        private const double MAX_SCALE = 4;  // Zoom maximal
        private const double OVERSHOOT = 0.15; // Rebond visuel aux bords

        private double xOffset;
        private double yOffset;
        private double startScale = 1;

        /// <summary>
        /// Pan distances are multiplied by this factor, which is never changed from 1.
        /// </summary>
        private float _screenScale = 1;

        //***** Paramètres utilisés pour un bitmap centré et zoomé au centre *****//
        private SKMatrix _m = SKMatrix.MakeIdentity();

        /// <summary>
        /// Snapshots taken when a gesture starts, so each update is rebuilt from the start state
        /// instead of compounding on _m.
        /// </summary>
        private SKMatrix _startPanM = SKMatrix.MakeIdentity();

        private SKMatrix _startPinchM = SKMatrix.MakeIdentity();

        private Point _startPinchAnchor = Point.Zero;
        private float _totalPinchScale = 1;

        private SKBitmap LimageChargee;

        private bool Initialized = false;

        private debugtest lesvalpan = new debugtest();

        private double StartX;
        private double StartY;

        private DateTime derniereactiontps;

        public bool LaRotProp = true;

        public ImagePreview()
        {
            PaintSurface += ImagePreview_PaintSurface;

            // Scale and pan gesture recognizers.
            var pinchGesture = new Xamarin.Forms.PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            // Tap gesture recognizer.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.NumberOfTapsRequired = 2;
            tapGesture.Tapped += OnTapped;
            GestureRecognizers.Add(tapGesture);

            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs puea)
        {
            if (TapOK == "True" && LimageChargee != null)
            {
                // Convertit le point d’ancrage du geste de pinch (origine relative) en position absolue dans le SK.Bitmap

                // Construit la transformation de zoom qui se superpose à la position de départ
                // C'est une matrice de transformation 2D

                Point Leendroitzoom = new Point(puea.ScaleOrigin.X * CanvasSize.Width, puea.ScaleOrigin.Y * CanvasSize.Height);

                // The anchor is the relative scale origin times the canvas size, in the canvas
                // pixels that _m works in: an origin of (0.5, 0.25) on an 800×600 canvas gives
                // (400, 150).
                switch (puea.Status)
                {
                    case GestureStatus.Started: // Sauvegarde l'état : matrice de départ du pinch + point d'ancrage
                        _startPinchM = _m;
                        _startPinchAnchor = Leendroitzoom;
                        _totalPinchScale = 1f;
                        break;

                    case GestureStatus.Running: // Applique le scale à la matrice sauvegardée
                        // Each update's Scale is a ratio to the previous update, so the values are
                        // multiplied: 1.1 then 1.2 gives 1.32 since the pinch started.
                        _totalPinchScale *= (float)puea.Scale;

                        SKMatrix zoom = SKMatrix.MakeScale(_totalPinchScale, _totalPinchScale, (float)_startPinchAnchor.X, (float)_startPinchAnchor.Y);

                        // The start matrix is applied first, then the zoom around the anchor saved
                        // at Started, giving the total scale since then.
                        SKMatrix.Concat(ref _m, ref zoom, ref _startPinchM);

                        // Actualise le canvas
                        InvalidateSurface();
                        break;

                    case GestureStatus.Completed:
                        // Pan updates that arrive within 300 ms of this moment are ignored, so
                        // fingers lifting after a pinch do not jolt the image.
                        derniereactiontps = DateTime.Now;
                        // Rien de spécial, la matrice courante est sauvegardée dans _m, point d'entrée
                        // pour tous les autres gestes.

                        break;
                }
            }
        }

        private void OnTapped(object sender, EventArgs e)
        {
            if (TapOK == "True")
            {
                _startPinchM = SKMatrix.MakeIdentity();
                // A scale of 1 is the identity, so _m becomes the identity and both zoom and pan
                // are reset.
                SKMatrix zoom = SKMatrix.MakeScale(1f, 1f, 0.5f, 0.5f);
                SKMatrix.Concat(ref _m, ref zoom, ref _startPinchM);
                InvalidateSurface();
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // On vérifie que le pan ne sois pas un double appui (double tap)
            if (TapOK == "True" && (e.StatusType == GestureStatus.Started || (DateTime.Now - derniereactiontps) > new TimeSpan(0, 0, 0, 0, 300)))
            {
                // Before any pinch the timestamp holds DateTime's default value, so the first pans
                // always pass. A start is always recorded, so later updates never build on a
                // snapshot taken before the pinch.
                switch (e.StatusType)
                {
                    case GestureStatus.Started: // Sauvegarde la matrice de départ
                        _startPanM = _m;
                        break;

                    case GestureStatus.Running: // Applique le drag à la matrice sauvegardée

                        // TotalX and TotalY are cumulative since the pan started, so they are
                        // combined with the start snapshot rather than with _m.
                        float pandeltax = (float)e.TotalX * _screenScale;  // le nombre fourni ne tient pas compte de la densité d'écran
                        float pandeltay = (float)e.TotalY * _screenScale;

                        SKMatrix pan = SKMatrix.MakeTranslation(pandeltax, pandeltay);

                        SKMatrix.Concat(ref _m, ref pan, ref _startPanM);

                        // Actualise le canvas
                        InvalidateSurface();

                        break;

                    case GestureStatus.Completed:

                        // Rien de spécial, la matrice courante est sauvegardée dans _m, point d'entrée
                        // pour tous les autres gestes

                        break;
                }
            }
        }

        private async Task<SKBitmap> OpenImageFile()
        {
            string path = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();

            SKBitmap originalimage = null;
            SKBitmap lebitmap = null;

            // A null Filename, a missing file or a failed decode returns null, and the canvas is
            // then cleared.
            if (Filename != null)
            {
                string filepath = System.IO.Path.Combine(path, Filename);
                if (await DependencyService.Get<IFileService>().fileexist(filepath))
                {
                    try
                    {
                        originalimage = SKBitmap.Decode(filepath);
                        // ROTATE 90 degrees  https://github.com/mono/SkiaSharp/issues/834
                        if (RotateProp)
                        {
                            // A 90° turn swaps the dimensions: 800×600 becomes 600×800.
                            var rotatedimage = new SKBitmap(originalimage.Height, originalimage.Width);
                            using (var surface = new SKCanvas(rotatedimage))
                            {
                                // The shift by the new width, followed by a clockwise turn, maps
                                // (x, y) to (height − y, x), which keeps the drawing inside the
                                // new bitmap.
                                surface.Translate(rotatedimage.Width, 0);
                                surface.RotateDegrees(90);
                                surface.DrawBitmap(originalimage, 0, 0);
                            }

                            // Only the rotated copy is returned, so the decoded original can be
                            // released here.
                            originalimage.Dispose();

                            lebitmap = rotatedimage;
                        }
                        else
                        {
                            lebitmap = originalimage;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            Initialized = true;
            return lebitmap;
        }

        private async void ImagePreview_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // PaintSurface est appelé lors de l'initialisation et lorsqu'on appelle la fonction Invalidate

            if (Filename == null) // Cas ou on affiche pas d'image, on vide d'eventuels bitmaps enregistrés
            {
                LimageChargee?.Dispose();
                LimageChargee = null;
            }

            // The bitmap is loaded once and reused by later redraws; a new Filename drops it
            // (ImageFileChanged). It loads on a worker thread, because waiting here on the UI
            // thread for awaits that need the UI thread would deadlock.
            if (LimageChargee == null)
            {
                LimageChargee = Task.Run(OpenImageFile).Result;
            }

            if(LimageChargee != null)
            {
                DrawBitmapAutoResize(LimageChargee, e.Info, e.Surface);
            }
            else
            {
                e.Surface.Canvas.Clear();
            }
        }

        /// <summary>
        /// Largest rectangle with the image's aspect that fits fullRect, centred in it. A 200×100
        /// image in 300×300 gives 300×150 with its top at 75.
        /// </summary>
        public SKRect GetAspectRectangle(SKSize imgSize, SKRect fullRect)
        {
            var maxSize = imgSize;
            float aspect = maxSize.Width / maxSize.Height;
            if (fullRect.Width / fullRect.Height > aspect)
            {
                maxSize.Height = fullRect.Height;
                maxSize.Width = maxSize.Height * aspect;
            }
            else
            {
                maxSize.Width = fullRect.Width;
                maxSize.Height = maxSize.Width / aspect;
            }

            var left = GetMidX(fullRect) - maxSize.Width / 2;
            var top = GetMidY(fullRect) - maxSize.Height / 2;
            return SKRect.Create(new SKPoint(left, top), maxSize);
        }

        public float GetMidX(SKRect rect)
        {
            return rect.Left + rect.Width / 2;
        }

        public float GetMidY(SKRect rect)
        {
            return rect.Top + rect.Height / 2;
        }

        private void DrawBitmapAutoResize(SKBitmap lebitmap, SKImageInfo imageinfo, SKSurface lasurface)
        {
            if (lebitmap != null)
            {
                // The float casts keep the fraction; integer division would give 0 for a 400×800
                // image.
                float imgaspect = (float)lebitmap.Width / (float)lebitmap.Height;

                int imgGoodHeight = imageinfo.Height;
                int imgGoodWidth = (int)(imgGoodHeight * imgaspect);

                // When the height-based size is too wide, the width is clamped instead. Canvas
                // 300×1000 with a 600×800 image: 750×1000 first, then 300×400.
                if (imgGoodWidth > imageinfo.Width || imgGoodHeight > imageinfo.Height)
                {
                    if (imgGoodWidth > imageinfo.Width)
                    {
                        imgGoodWidth = imageinfo.Width;
                        imgGoodHeight = (int)(imgGoodWidth / imgaspect);
                    }
                    else
                    {
                        imgGoodHeight = imageinfo.Height;
                        imgGoodWidth = (int)(imgGoodHeight * imgaspect);
                    }
                }

                // Half the leftover space on each side centres the image; integer division can
                // leave it one pixel off centre.
                int diffhorz = (imageinfo.Width - imgGoodWidth) / 2;
                int diffvert = (imageinfo.Height - imgGoodHeight) / 2;

                // SetMatrix replaces the canvas transform, so the gestures act on the already
                // fitted and centred rectangle.
                lasurface.Canvas.SetMatrix(_m);
                lasurface.Canvas.Clear();

                lasurface.Canvas.DrawBitmap(lebitmap, new SKRect(diffhorz, diffvert, imgGoodWidth + diffhorz, imgGoodHeight + diffvert));
            }
        }

        public bool DisplayLineHelper
        {
            get => (bool)GetValue(DisplayLineHelperProperty);
            set => SetValue(DisplayLineHelperProperty, value);
        }

        public bool RotateProp
        {
            get => (bool)GetValue(RotateProperty);
            set => SetValue(RotateProperty, value);
        }

        public string TapOK
        {
            get => (string)GetValue(TapOKProperty);
            set => SetValue(TapOKProperty, value);
        }

        public string Filename
        {
            get => (string)GetValue(FilenameProperty);
            set => SetValue(FilenameProperty, value);
        }

        private static async void ImageFileChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var preview = (ImagePreview)bindable;
            preview.LimageChargee?.Dispose();
            preview.LimageChargee = null;
            preview.InvalidateSurface();
        }

        public bool Refresh
        {
            get => (bool)GetValue(RefreshProperty);
            set => SetValue(RefreshProperty, value);
        }

        private static async void ForceRefresh(BindableObject bindable, object oldValue, object newValue)
        {
            // The redraw waits two seconds after the change.
            await Task.Delay(2000);
            ((ImagePreview)bindable).InvalidateSurface();
        }
    }
}
