// Stand-in for Android.OS, Android.Provider, Android.Manifest and Android.Graphics (Mono.Android, not served):
// the members the head calls. The device reports API level 28 and keeps shared storage in MOSS_SHARED_DIR.
using System.IO;
using Android.App;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        /// <summary>Shared (external) storage: MOSS_SHARED_DIR.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                Directory.CreateDirectory(AndroidHost.SharedDir);
                return new Java.IO.File(AndroidHost.SharedDir);
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Graphics
{
    public class Typeface
    {
    }
}
