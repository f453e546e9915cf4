// The launcher, a stand-in for Android starting the app. It does Android's part and no more: the main loop,
// MainActivity created and its OnCreate called on the main thread, the loop kept running until the app finishes.
// First it keeps the Safety rule: the stored PlateSettings name 127.0.0.1 before any plate call.
// Settings (MOSS_DATA_DIR, MOSS_WIFI_NETWORKS, …): see stubs/Mono.Android/AndroidHost.cs.
using System.IO;
using Android.App;
using Newtonsoft.Json.Linq;
using Teltenix.Moss.Droid;
using Teltenix.Moss.Models;

public static class Program
{
    public static int Main()
    {
        EnsureLoopbackPlate();
        AndroidHost.Post(() => AndroidHost.Create(new MainActivity()));
        AndroidHost.RunMainLoop();
        return AndroidHost.Crash == null ? 0 : 1;
    }

    /// <summary>
    /// The app stores PlateSettings as JSON in the file "PlateSettings" of its data folder (StorageService over
    /// FileService.GetbaseFolderPath(true)); this sets its "IpAdresse" to 127.0.0.1 and keeps the other fields.
    /// </summary>
    public static void EnsureLoopbackPlate()
    {
        var path = Path.Combine(Application.Context.FilesDir.AbsolutePath, StorageNameConst.PlateSettings);
        var settings = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        settings["IpAdresse"] = "127.0.0.1";
        File.WriteAllText(path, settings.ToString(Newtonsoft.Json.Formatting.None));
    }
}
