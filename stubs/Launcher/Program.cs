// The launcher, a stand-in for Android starting the app. It does Android's part and no more: the main loop,
// MainActivity created and its OnCreate called on the main thread, the loop kept running until the app finishes.
// First it keeps the Safety rule: the stored PlateSettings name 127.0.0.1 before any plate call.
// Settings (MOSS_DATA_DIR, MOSS_WIFI_NETWORKS, …): see stubs/Mono.Android/AndroidHost.cs.
// The person's taps and typing come from standard input, one a line, on the page on screen:
//   tap NAME [N]   runs the view model's command NAME (with item N of the page's list, for a tap on a row)
//   type NAME TEXT sets the view model's property NAME to TEXT, as typing into its field (or swiping to a number) does
//   answer BUTTON  the button tapped in the next alert (yes/no, or the button's text); otherwise the accept button
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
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
        new Thread(ReadTaps) { IsBackground = true }.Start();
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

    static void ReadTaps()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
                continue;
            if (words[0] == "answer")
            {
                if (words[1] == "yes" || words[1] == "no")
                    AndroidHost.AnswerNextAlert(words[1] == "yes");
                else
                    AndroidHost.AnswerNextDialog(line.Trim().Substring(7));
                continue;
            }
            AndroidHost.Post(() =>
            {
                // The page's view model, else the one of the part of the page that binds NAME (a carousel's item).
                var page = Xamarin.Forms.Platform.Android.Platform.CurrentPage;
                var vm = page == null ? null : new[] { page.BindingContext }.Concat(page.Descendants().Select(e => e.BindingContext))
                    .FirstOrDefault(c => c?.GetType().GetProperty(words[1]) != null) ?? page.BindingContext;
                var property = vm?.GetType().GetProperty(words[1]);
                if (property == null)
                    AndroidHost.Print("[input] no " + words[1] + " on this page");
                else if (words[0] == "type")
                    property.SetValue(vm, Convert.ChangeType(words.Length > 2 ? words[2] : "", property.PropertyType));
                else if (words[0] == "tap" && property.GetValue(vm) is ICommand command)
                {
                    var row = words.Length > 2 ? vm.GetType().GetProperties().Select(p => p.GetValue(vm)).OfType<IList>()
                        .FirstOrDefault(l => l.Count > int.Parse(words[2]))?[int.Parse(words[2])] : null;
                    AndroidHost.Print("[input] tap " + words[1]);
                    if (command.CanExecute(row))
                        command.Execute(row);
                }
            });
        }
    }
}
