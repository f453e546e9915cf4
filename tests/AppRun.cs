using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using GalaSoft.MvvmLight.Messaging;
using Teltenix.Moss.Droid;
using Teltenix.Moss.Models;
using Xamarin.Forms;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Teltenix.Moss.Tests
{
    /// <summary>
    /// Starts the app in-process as the launcher does (fresh data folders, the plate's IP stored as 127.0.0.1
    /// first, MainActivity created on the Android stand-in's main loop) and ends it on dispose.
    /// </summary>
    public sealed class AppRun : IAsyncDisposable
    {
        public string Root { get; private set; }
        System.Threading.Thread _mainLoop;
        public string DataDir => AndroidHost.DataDir;

        /// <param name="prepare">Runs after the stand-in is reset and before the start: store files, set Wi-Fi…</param>
        public static async Task<AppRun> Start(Action<AppRun> prepare = null, bool start = true)
        {
            var run = new AppRun { Root = Path.Combine(Path.GetTempPath(), "moss-test-" + Guid.NewGuid().ToString("N")) };
            Environment.SetEnvironmentVariable("MOSS_DATA_DIR", Path.Combine(run.Root, "data"));
            Environment.SetEnvironmentVariable("MOSS_SHARED_DIR", Path.Combine(run.Root, "shared"));
            Environment.SetEnvironmentVariable("MOSS_PRINT_DIR", Path.Combine(run.Root, "print"));
            Environment.SetEnvironmentVariable("MOSS_CAMERA_DIR", Path.Combine(run.Root, "camera"));
            foreach (var name in new[] { "MOSS_WIFI_NETWORKS", "MOSS_WIFI_CONNECTED", "MOSS_PRINTER_SSID", "MOSS_DENY_PERMISSIONS" })
                Environment.SetEnvironmentVariable(name, null);
            Directory.CreateDirectory(Path.Combine(run.Root, "camera"));
            AndroidHost.Reset();
            AndroidHost.UserDelay = TimeSpan.FromMilliseconds(20);
            App.CurrentContext = new Context();
            Messenger.Reset();
            // As a new app process would have: no connectivity listener of an earlier App, a new plate socket.
            typeof(Plugin.Connectivity.ConnectivityImplementation).GetField("ConnectivityChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(Plugin.Connectivity.CrossConnectivity.Current, null);
            App.CurrentContext.CurrentPlateSettings = new PlateSettings { IpAdresse = "127.0.0.1" };
            DependencyService.RegisterSingleton<Services.IConnectivitySocket>(new Droid.Services.ConnectivitySocket());
            App.CurrentContext.CurrentPlateSettings = null;
            Program.EnsureLoopbackPlate();
            prepare?.Invoke(run);
            run._mainLoop = AndroidHost.StartMainLoopThread();
            if (start)
                await AndroidHost.RunOnMainThread(() => AndroidHost.Create(new MainActivity()));
            return run;
        }

        /// <summary>Stores a logged-in user (auto-login), so the app opens on the patients list.</summary>
        public void StoreUser(string name = "doc", string password = "pw", bool autoLogin = true) =>
            Store(StorageNameConst.User, new User { UserName = name, Password = password, AutoLogin = autoLogin });

        public void Store<T>(string file, T value) =>
            File.WriteAllText(Path.Combine(DataDir, file), Newtonsoft.Json.JsonConvert.SerializeObject(value));

        public T Read<T>(string file)
        {
            var path = Path.Combine(DataDir, file);
            return File.Exists(path) ? Newtonsoft.Json.JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        /// <summary>Waits (on the main thread) until the predicate holds; fails the test after the timeout.</summary>
        public async Task Until(Func<bool> predicate, int seconds = 10, string what = null)
        {
            if (!await AndroidHost.WaitUntil(predicate, TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException((what ?? "condition") + " not met; screen output:\n" + string.Join("\n", AndroidHost.Output.TakeLast(25)));
        }

        /// <summary>Waits until the page on screen is a TPage and returns it with its view model.</summary>
        public async Task<(TPage page, TViewModel vm)> Shown<TPage, TViewModel>(int seconds = 10) where TPage : Page
        {
            await Until(() => Platform.CurrentPage is TPage && Platform.CurrentPage.BindingContext is TViewModel, seconds, typeof(TPage).Name + " shown");
            var page = (TPage)Platform.CurrentPage;
            return (page, (TViewModel)page.BindingContext);
        }

        public Task Main(Action action) => AndroidHost.RunOnMainThread(action);

        public Task<T> Main<T>(Func<T> func) => AndroidHost.RunOnMainThread(func);

        public bool Printed(string text) => AndroidHost.Output.Any(l => l.Contains(text));

        public async ValueTask DisposeAsync()
        {
            // Let work in flight (a save awaiting its file) come back to the main thread and finish first: a
            // continuation left behind would keep the services' locks (StorageService) for the next run.
            for (int quiet = 0, turns = 0; quiet < 5 && turns < 60 && !AndroidHost.Finished.IsCompleted; turns++)
            {
                await Task.Delay(50);
                quiet = AndroidHost.Pending == 0 ? quiet + 1 : 0;
            }
            AndroidHost.Quit();
            // The next run's Reset must not meet this run's loop still turning.
            await Task.Run(() => _mainLoop.Join(TimeSpan.FromSeconds(10)));
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
