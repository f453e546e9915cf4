// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): the members the app calls.
// The camera is a folder: while IsScanning and IsAnalyzing, the view looks every 200 ms in the folder
// named by $MOSS_CAMERA_DIR for .png/.jpg/.jpeg images, decodes each new image (or one rewritten since)
// once with SkiaSharp and ZXing.Net (QR codes), and on a code sets Result and runs ScanResultCommand
// with it, on the main thread. As the package's renderer, the camera stops while the view's page is off
// screen (Disappearing) and starts again when it appears.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Setting IsScanning finds the enclosing page once, then starts or stops a timer whose polls
    /// are skipped while another poll runs or analysis is off. A poll decodes unseen images oldest
    /// first and stops at the first code, handing it to the main thread. There OnDecoded drops the
    /// code if scanning or analysis ended in the meantime.
    /// </summary>
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning),
            typeof(bool), typeof(ZXingScannerView), false, propertyChanged: OnIsScanningChanged);

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing),
            typeof(bool), typeof(ZXingScannerView), true,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).analyzing = (bool)n);

        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result),
            typeof(Result), typeof(ZXingScannerView), null);

        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand),
            typeof(ICommand), typeof(ZXingScannerView), null);

        const int PollMs = 200;
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        readonly object timerLock = new object();
        readonly HashSet<string> seenImages = new HashSet<string>();
        Timer timer;
        int polling;
        volatile bool analyzing = true;

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        public Result Result
        {
            get { return (Result)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public ICommand ScanResultCommand
        {
            get { return (ICommand)GetValue(ScanResultCommandProperty); }
            set { SetValue(ScanResultCommandProperty, value); }
        }

        static void OnIsScanningChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingScannerView)bindable;
            view.WatchPage();
            view.Camera((bool)newValue);
        }

        void Camera(bool on)
        {
            lock (timerLock)
            {
                timer?.Dispose();
                timer = on ? new Timer(_ => Poll(), null, 0, PollMs) : null;
            }
        }

        Page page;

        void WatchPage()
        {
            if (page != null)
                return;
            Element e = Parent;
            while (e != null && !(e is Page))
                e = e.Parent;
            if ((page = e as Page) == null)
                return;
            page.Disappearing += (s, a) => Camera(false);
            page.Appearing += (s, a) => Camera(IsScanning);
        }

        void Poll()
        {
            if (!analyzing || Interlocked.Exchange(ref polling, 1) == 1)
                return;
            try
            {
                var folder = Environment.GetEnvironmentVariable("MOSS_CAMERA_DIR");
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    return;
                var images = new DirectoryInfo(folder).GetFiles()
                    .Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
                    .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name);
                foreach (var image in images)
                {
                    // A file is known by its path, size and write time, so a rewritten image is read again.
                    if (!analyzing || !seenImages.Add(image.FullName + "|" + image.Length + "|" + image.LastWriteTimeUtc.Ticks))
                        continue;
                    var result = Decode(image.FullName);
                    if (result != null)
                    {
                        Device.BeginInvokeOnMainThread(() => OnDecoded(result));
                        return;
                    }
                }
            }
            catch (IOException)
            {
                // The folder changed while it was read: the next poll looks again.
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                Interlocked.Exchange(ref polling, 0);
            }
        }

        static Result Decode(string path)
        {
            try
            {
                using (var decoded = SKBitmap.Decode(path))
                {
                    if (decoded == null)
                        return null;
                    using (var rgba = decoded.Copy(SKColorType.Rgba8888))
                    {
                        int width = rgba.Width, height = rgba.Height, rowBytes = rgba.RowBytes;
                        var source = rgba.Bytes;
                        var pixels = new byte[width * height * 4];
                        for (int y = 0; y < height; y++)
                            Buffer.BlockCopy(source, y * rowBytes, pixels, y * width * 4, width * 4);
                        var reader = new BarcodeReaderGeneric();
                        // Only QR codes are read here, where the real scanner tries every format
                        // unless its options limit them.
                        reader.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
                        reader.Options.TryHarder = true;
                        return reader.Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        void OnDecoded(Result result)
        {
            if (!IsScanning || !IsAnalyzing)
                return;
            Result = result;
            var command = ScanResultCommand;
            if (command != null && command.CanExecute(result))
                command.Execute(result);
        }
    }
}
