// Stand-in for Android.Content (Mono.Android, not served): Context, Intent, PackageManager and Resources, with the
// data folder, the manifest and the screen taken from AndroidHost's settings.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context
    {
        public const string PrintService = "print";
        public const string WifiService = "wifi";

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual string PackageName => PackageManager.Instance.ManifestPackage;

        public virtual Resources Resources => Resources.Instance;

        /// <summary>The app's private data folder (MOSS_DATA_DIR).</summary>
        public virtual Java.IO.File FilesDir
        {
            get
            {
                Directory.CreateDirectory(AndroidHost.DataDir);
                return new Java.IO.File(AndroidHost.DataDir);
            }
        }

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case PrintService: return new Android.Print.PrintManager();
                case WifiService: return new Android.Net.Wifi.WifiManager();
                default: return null;
            }
        }

        /// <summary>
        /// Any intent other than the Wi-Fi settings action throws ActivityNotFoundException in this
        /// stub, whereas Android starts whichever installed activity resolves the intent.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            AndroidHost.StartSystemActivity(this, intent, null);
        }
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    /// <summary>Knows one package: the app, as its AndroidManifest.xml (AndroidHost.ManifestPath) declares it.</summary>
    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        internal static readonly PackageManager Instance = new PackageManager();

        XElement Manifest => XDocument.Load(AndroidHost.ManifestPath).Root;

        internal string ManifestPackage => (string)Manifest.Attribute("package");

        /// <summary>Whether the manifest asks for the permission (Android refuses those it does not).</summary>
        internal bool Declares(string permission) =>
            Manifest.Elements("uses-permission").Any(e => (string)e.Attribute(AndroidNs + "name") == permission);

        /// <summary>
        /// The flags argument is ignored in this stub, unlike Android, where flags add details such
        /// as permissions or signatures to the returned PackageInfo.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Manifest;
            if (packageName != (string)manifest.Attribute("package"))
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)manifest.Attribute(AndroidNs + "versionName"),
                VersionCode = int.Parse((string)manifest.Attribute(AndroidNs + "versionCode") ?? "0"),
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        internal static readonly Resources Instance = new Resources();

        /// <summary>The screen from MOSS_SCREEN.</summary>
        public virtual Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics
        {
            WidthPixels = AndroidHost.ScreenWidthPixels,
            HeightPixels = AndroidHost.ScreenHeightPixels,
            Density = AndroidHost.ScreenDensity,
        };
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
