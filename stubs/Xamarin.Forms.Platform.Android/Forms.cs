// Stand-in for the Xamarin.Forms Android platform (not served): Forms.Init and what Forms asks of a platform
// (Device.PlatformServices, Device.Info, system styles, the renderer registrar), over the Android stand-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Init records the activity as Context on every call, but does the rest only on the first: it
    /// loads the app's referenced assemblies, installs the platform services and device info over
    /// AndroidHost, and picks the tablet idiom when the shorter screen side is at least 600
    /// density-independent units. It also registers the system text styles and scans for exported
    /// renderers and dependencies. The services post main-thread work and timers to AndroidHost.
    /// Native sizes are estimated from text length and font size, where the real platform measures
    /// native views.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            // Android loads every assembly of the package at start; here the app's and those it references.
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
                Assembly.Load(name);

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            var metrics = activity.Resources.DisplayMetrics;
            Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // Finds the [assembly: ExportRenderer] handlers, and lets DependencyService find [assembly: Dependency].
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(AndroidHost.ScreenWidthPixels, AndroidHost.ScreenHeightPixels);

        public override Size ScaledScreenSize => new Size(AndroidHost.ScreenWidthPixels / ScalingFactor, AndroidHost.ScreenHeightPixels / ScalingFactor);

        public override double ScalingFactor => AndroidHost.ScreenDensity;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = TextStyle(24),
                [Device.Styles.SubtitleStyleKey] = TextStyle(16),
                [Device.Styles.BodyStyleKey] = TextStyle(16),
                [Device.Styles.CaptionStyleKey] = TextStyle(12),
                [Device.Styles.ListItemTextStyleKey] = TextStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14),
            };
        }

        static Style TextStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !AndroidHost.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, where the real Android platform reports the system's dark or light night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => AndroidHost.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => AndroidHost.StartTimer(interval, callback);

        public Ticker CreateTicker() => new MainLoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Unlike the real platform, which downloads the stream over HTTP, this always throws, so
        /// images from a URI fail.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("No network images on this stand-in: " + uri);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("No isolated storage on this stand-in");

        /// <summary>
        /// Prints the URI instead of starting an Android view intent as the real platform does.
        /// </summary>
        public void OpenUriAction(Uri uri) => AndroidHost.Print("[open] " + uri);

        public void QuitApplication() => AndroidHost.CurrentActivity?.Finish();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            NativeSize.Estimate(view, widthConstraint, heightConstraint);
    }

    /// <summary>Forms' animation clock: a 16 ms timer on the main loop while animations run.</summary>
    sealed class MainLoopTicker : Ticker
    {
        int _generation;
        bool _enabled;

        protected override void EnableTimer()
        {
            if (_enabled)
                return;
            _enabled = true;
            var generation = ++_generation;
            AndroidHost.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (!_enabled || generation != _generation)
                    return false;
                SendSignals(-1);
                return true;
            });
        }

        protected override void DisableTimer() => _enabled = false;
    }

    /// <summary>What a native view would measure: a plain estimate from the text and font size, fixed sizes otherwise.</summary>
    static class NativeSize
    {
        public static SizeRequest Estimate(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    return Text(label.Text ?? label.FormattedText?.ToString(), label.FontSize, 0, 0, widthConstraint);
                case Button button:
                    return Text(button.Text, button.FontSize, 32, 24, widthConstraint, minHeight: 48);
                case Entry entry:
                    return Field(entry.Text ?? entry.Placeholder, entry.FontSize, widthConstraint, 48);
                case Editor editor:
                    return Field(editor.Text ?? editor.Placeholder, editor.FontSize, widthConstraint, 96);
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return Field(null, 14, widthConstraint, 48);
                case Switch _:
                    return Fixed(52, 32);
                case ProgressBar _:
                    return Fixed(Finite(widthConstraint, 100), 4);
                case Slider _:
                    return Fixed(Finite(widthConstraint, 100), 32);
                case WebView _:
                case ListView _:
                    return Fixed(Finite(widthConstraint, 300), Finite(heightConstraint, 300));
                default:
                    return Fixed(40, 40);
            }
        }

        static double Finite(double value, double otherwise) => double.IsInfinity(value) || double.IsNaN(value) ? otherwise : value;

        static SizeRequest Fixed(double width, double height) => new SizeRequest(new Size(width, height));

        static SizeRequest Text(string text, double fontSize, double padX, double padY, double widthConstraint, double minHeight = 0)
        {
            if (fontSize <= 0)
                fontSize = 14;
            var textWidth = (text ?? "").Length * fontSize * 0.5;
            var width = textWidth + padX;
            var lines = 1.0;
            if (width > widthConstraint && widthConstraint > padX)
            {
                lines = Math.Ceiling(textWidth / (widthConstraint - padX));
                width = widthConstraint;
            }
            var height = Math.Max(minHeight, lines * fontSize * 1.25 + padY);
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, fontSize + padX), height));
        }

        static SizeRequest Field(string text, double fontSize, double widthConstraint, double height)
        {
            var width = Finite(widthConstraint, Math.Max(100, (text ?? "").Length * (fontSize > 0 ? fontSize : 14) * 0.5 + 16));
            return new SizeRequest(new Size(width, height), new Size(40, height));
        }
    }
}
