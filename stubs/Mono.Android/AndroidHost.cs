// Stand-in for the Android device around the app (no Android API): its main thread, and the settings and
// test seams that map the device to this machine. This is the stand-in's control panel for launchers and tests.
//
// Settings (environment variables, read at first use and again by Reset(); tests may also set the properties):
//   MOSS_DATA_DIR        the app's data folder (Context.FilesDir)             default: <temp>/moss-data
//   MOSS_SHARED_DIR      shared/external storage (ExternalStorageDirectory)    default: MOSS_DATA_DIR/shared
//   MOSS_SCREEN          "1080x1920@2.625": pixels and density                  default: 1080x1920@2.625
//   MOSS_WIFI_NETWORKS   comma list of the Wi-Fi networks in range              default: none
//   MOSS_WIFI_CONNECTED  the network connected at start (may be empty)          default: none
//   MOSS_PRINT_DIR       the print spool folder                                 default: <temp>/moss-print
//   MOSS_PRINTER_SSID    the Wi-Fi network the printer is on                    default: none
//   MOSS_DENY_PERMISSIONS comma list of permissions the user refuses            default: none (all granted)
//   MOSS_MANIFEST        the AndroidManifest.xml to read                        default: next to the app's assemblies
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public static class AndroidHost
    {
        static AndroidHost() { Reset(); }

        // ---------------------------------------------------------------- settings
        public static string DataDir { get; set; }
        public static string SharedDir { get; set; }
        public static string PrintDir { get; set; }
        public static string PrinterSsid { get; set; }
        public static string ManifestPath { get; set; }
        public static int ScreenWidthPixels { get; set; }
        public static int ScreenHeightPixels { get; set; }
        public static float ScreenDensity { get; set; }
        /// <summary>How long the stand-in "user" takes to answer a dialog or a settings screen.</summary>
        public static TimeSpan UserDelay { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Forgets every state (grants, Wi-Fi, answers, output, spool list, main loop) and reads the settings again.
        /// A main loop still running on another thread is stopped first.
        /// </summary>
        public static void Reset()
        {
            var running = _mainThread;
            if (running != null && running != Thread.CurrentThread && running.IsAlive)
            {
                Quit();
                running.Join(TimeSpan.FromSeconds(10));
            }
            lock (Gate)
            {
                Queue.Clear();
                Timers.Clear();
                _quit = false;
            }
            DataDir = Env("MOSS_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "moss-data");
            Environment.SetEnvironmentVariable("MOSS_DATA_DIR", DataDir); // PCLStorage's LocalStorage reads it
            SharedDir = Env("MOSS_SHARED_DIR") ?? Path.Combine(DataDir, "shared");
            PrintDir = Env("MOSS_PRINT_DIR") ?? Path.Combine(Path.GetTempPath(), "moss-print");
            PrinterSsid = Env("MOSS_PRINTER_SSID") ?? "";
            ManifestPath = Env("MOSS_MANIFEST") ?? Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            var screen = Regex.Match(Env("MOSS_SCREEN") ?? "1080x1920@2.625", @"^(\d+)x(\d+)@([\d.]+)$");
            if (!screen.Success)
                throw new FormatException("MOSS_SCREEN must look like 1080x1920@2.625");
            ScreenWidthPixels = int.Parse(screen.Groups[1].Value);
            ScreenHeightPixels = int.Parse(screen.Groups[2].Value);
            ScreenDensity = float.Parse(screen.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture);
            WifiNetworks = new List<string>(List(Env("MOSS_WIFI_NETWORKS")));
            WifiConnected = Env("MOSS_WIFI_CONNECTED") ?? "";
            if (WifiConnected != "" && !WifiNetworks.Contains(WifiConnected))
                WifiNetworks.Add(WifiConnected);
            WifiEnabled = true;
            WifiSettingsChoice = null;
            DeniedPermissions = new HashSet<string>(List(Env("MOSS_DENY_PERMISSIONS")).Select(FullPermissionName));
            GrantedPermissions = new HashSet<string>();
            while (Answers.TryDequeue(out _)) { }
            lock (OutputLock) OutputLines.Clear();
            PrintedJobs = new List<PrintedJob>();
            CurrentActivity = null;
            Crash = null;
            _finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        static string Env(string name)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        static IEnumerable<string> List(string value) =>
            (value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);

        // ---------------------------------------------------------------- console output
        static readonly object OutputLock = new object();
        static readonly List<string> OutputLines = new List<string>();

        /// <summary>Every line the stand-ins printed ("[screen] …", "[alert] …", "[permission] …", "[wifi] …", "[print] …").</summary>
        public static IReadOnlyList<string> Output { get { lock (OutputLock) return OutputLines.ToList(); } }

        public static void Print(string line)
        {
            lock (OutputLock)
            {
                OutputLines.Add(line);
                Console.WriteLine(line);
            }
        }

        // ---------------------------------------------------------------- main thread
        sealed class Timed { public long Due; public long Seq; public Action Action; }
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly List<Timed> Timers = new List<Timed>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static long _seq;
        static bool _quit;
        static Thread _mainThread;

        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>How many posted callbacks wait for the main thread (timers not counted).</summary>
        public static int Pending { get { lock (Gate) return Queue.Count; } }

        public static void Post(Action action)
        {
            lock (Gate)
            {
                Queue.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            lock (Gate)
            {
                Timers.Add(new Timed { Due = Clock.ElapsedMilliseconds + (long)delay.TotalMilliseconds, Seq = _seq++, Action = action });
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Calls back on the main thread every interval for as long as the callback returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            PostDelayed(() => { if (callback()) StartTimer(interval, callback); }, interval);
        }

        /// <summary>
        /// Runs the main loop on the calling thread (which becomes the main thread) until Quit, the activity's
        /// Finish, or a crash (an exception thrown by a main-thread callback, as on Android).
        /// </summary>
        public static void RunMainLoop()
        {
            lock (Gate)
            {
                _mainThread = Thread.CurrentThread;
                _quit = false;
            }
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            while (true)
            {
                Action next = null;
                lock (Gate)
                {
                    while (!_quit && next == null)
                    {
                        var now = Clock.ElapsedMilliseconds;
                        foreach (var t in Timers.Where(t => t.Due <= now).OrderBy(t => t.Due).ThenBy(t => t.Seq).ToList())
                        {
                            Timers.Remove(t);
                            Queue.Enqueue(t.Action);
                        }
                        if (Queue.Count > 0)
                            next = Queue.Dequeue();
                        else
                            Monitor.Wait(Gate, Timers.Count == 0 ? -1 : (int)Math.Max(1, Timers.Min(t => t.Due) - now));
                    }
                    if (_quit)
                        break;
                }
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    Crash = ex;
                    Print("[crash] " + ex);
                    _finished.TrySetException(ex);
                    Quit();
                }
            }
        }

        /// <summary>Starts the main loop on a new thread (for tests) and returns that thread.</summary>
        public static Thread StartMainLoopThread()
        {
            var started = new ManualResetEventSlim();
            var thread = new Thread(() => { Post(started.Set); RunMainLoop(); }) { IsBackground = true, Name = "main" };
            thread.Start();
            started.Wait();
            return thread;
        }

        /// <summary>Stops the main loop after the callback that is running.</summary>
        public static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>Runs the function on the main thread (fails when the main loop has stopped).</summary>
        public static Task<T> RunOnMainThread<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Gate)
                if (_quit)
                    throw new InvalidOperationException("The main loop has stopped.");
            Post(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task;
        }

        public static Task RunOnMainThread(Action action) => RunOnMainThread(() => { action(); return true; });

        /// <summary>Evaluates the predicate on the main thread every 50 ms until it holds (true), or the time is up or
        /// the app has ended (false).</summary>
        public static async Task<bool> WaitUntil(Func<bool> predicate, TimeSpan timeout)
        {
            var end = Clock.Elapsed + timeout;
            while (!_finished.Task.IsCompleted)
            {
                var check = RunOnMainThread(predicate);
                await Task.WhenAny(check, _finished.Task, Task.Delay(end - Clock.Elapsed > TimeSpan.Zero ? end - Clock.Elapsed : TimeSpan.Zero));
                if (check.IsCompleted && await check)
                    return true;
                if (Clock.Elapsed > end)
                    return false;
                await Task.Delay(50);
            }
            return false;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => AndroidHost.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                    d(state);
                else
                    RunOnMainThread(() => d(state)).Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // ---------------------------------------------------------------- the activity
        static TaskCompletionSource<bool> _finished;

        public static Activity CurrentActivity { get; private set; }

        /// <summary>The exception that crashed the app, if one did.</summary>
        public static Exception Crash { get; private set; }

        /// <summary>Completes when the activity finishes (faults when the app crashes).</summary>
        public static Task Finished => _finished.Task;

        /// <summary>What Android does when it starts an activity: call its OnCreate (no saved state). Main thread.</summary>
        public static void Create(Activity activity)
        {
            CurrentActivity = activity;
            activity.PerformCreate(null);
        }

        internal static void OnFinish(Activity activity)
        {
            Print("[app] finish");
            _finished.TrySetResult(true);
            Quit();
        }

        /// <summary>The system screens an intent can open. Only the Wi-Fi settings exist here.</summary>
        internal static void StartSystemActivity(Context from, Intent intent, int? requestCode)
        {
            if (intent.Action != Android.Provider.Settings.ActionWifiSettings)
                throw new ActivityNotFoundException("No activity found to handle " + intent.Action);
            Print("[wifi] settings opened");
            PostDelayed(() =>
            {
                // The user picks a network in range: the settable choice, else the plate's (*_SVR_*), else the first.
                var choice = WifiSettingsChoice ?? WifiNetworks.FirstOrDefault(n => n.Contains("_SVR_")) ?? WifiNetworks.FirstOrDefault();
                var joined = !string.IsNullOrEmpty(choice) && JoinWifi(choice);
                Print("[wifi] settings closed" + (joined ? ", joined " + choice : ", nothing joined"));
                if (requestCode.HasValue && from is Activity activity)
                    activity.PerformActivityResult(requestCode.Value, joined || WifiConnected != "" ? Result.Ok : Result.Canceled, null);
            }, UserDelay);
        }

        // ---------------------------------------------------------------- dialogs (alerts and action sheets)
        static readonly ConcurrentQueue<object> Answers = new ConcurrentQueue<object>();

        /// <summary>Queues the answer to the next alert: true taps accept, false taps cancel. Default: accept.</summary>
        public static void AnswerNextAlert(bool accept) => Answers.Enqueue(accept);

        /// <summary>Queues the button to tap in the next action sheet (or alert: accept if it names the accept button).</summary>
        public static void AnswerNextDialog(string button) => Answers.Enqueue(button);

        /// <summary>For the platform: the queued answer, if any.</summary>
        public static bool TryTakeAnswer(out object answer) => Answers.TryDequeue(out answer);

        // ---------------------------------------------------------------- permissions
        /// <summary>Permissions the user refuses when asked (full names, "android.permission.CAMERA"). Those the
        /// manifest does not declare are refused too.</summary>
        public static HashSet<string> DeniedPermissions { get; private set; }

        /// <summary>Permissions granted so far (CheckSelfPermission reports denied until one is granted once).</summary>
        public static HashSet<string> GrantedPermissions { get; private set; }

        public static string FullPermissionName(string name) =>
            name.Contains(".") ? name : "android.permission." + name.ToUpperInvariant();

        internal static Permission CheckPermission(string permission)
        {
            lock (GrantedPermissions)
                return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>The permission dialog: the user answers later, on the main thread, as a tap would.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Print("[permission] asked: " + string.Join(", ", permissions));
            PostDelayed(() =>
            {
                var results = new Permission[permissions.Length];
                for (int i = 0; i < permissions.Length; i++)
                {
                    bool granted;
                    lock (GrantedPermissions)
                    {
                        granted = PackageManager.Instance.Declares(permissions[i]) && !DeniedPermissions.Contains(permissions[i]);
                        if (granted)
                            GrantedPermissions.Add(permissions[i]);
                    }
                    results[i] = granted ? Permission.Granted : Permission.Denied;
                    Print("[permission] " + permissions[i] + ": " + (granted ? "granted" : "denied"));
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            }, UserDelay);
        }

        // ---------------------------------------------------------------- Wi-Fi
        /// <summary>The networks in range (also the saved ones).</summary>
        public static List<string> WifiNetworks { get; private set; }

        /// <summary>The connected network's name, "" when none.</summary>
        public static string WifiConnected { get; private set; }

        public static bool WifiEnabled { get; private set; }

        /// <summary>The network the user picks in the Wi-Fi settings; null: the *_SVR_* one else the first; "": none.</summary>
        public static string WifiSettingsChoice { get; set; }

        /// <summary>Raised on the main thread when the device joins (true) or loses (false) a network, as Android's
        /// connectivity broadcast; the Plugin.Connectivity stand-in hears it through its OnConnectivityChanged.</summary>
        public static event Action<bool> ConnectivityChanged;

        /// <summary>Joins a network in range (Wi-Fi switched on if needed); false when it is not in range.</summary>
        public static bool JoinWifi(string ssid)
        {
            if (!WifiNetworks.Contains(ssid))
                return false;
            WifiEnabled = true;
            if (WifiConnected == ssid)
                return true;
            WifiConnected = ssid;
            Print("[wifi] connected: " + ssid);
            Broadcast(true);
            return true;
        }

        public static void DropWifi()
        {
            if (WifiConnected == "")
                return;
            Print("[wifi] disconnected: " + WifiConnected);
            WifiConnected = "";
            Broadcast(false);
        }

        internal static void SetWifiEnabled(bool enabled)
        {
            if (!enabled)
                DropWifi();
            WifiEnabled = enabled;
        }

        /// <summary>Android's connectivity broadcast, received on the main thread (by the Connectivity plugin too).</summary>
        static void Broadcast(bool connected)
        {
            Post(() =>
            {
                ConnectivityChanged?.Invoke(connected);
                Plugin.Connectivity.CrossConnectivity.Current.OnConnectivityChanged(connected);
            });
        }

        // ---------------------------------------------------------------- printing
        public sealed class PrintedJob
        {
            public string Name { get; internal set; }
            public string Html { get; internal set; }
            /// <summary>The file names of the images the page references.</summary>
            public IReadOnlyList<string> Images { get; internal set; }
            /// <summary>"printer &lt;ssid&gt;" when the device is on the printer's network, else "PDF".</summary>
            public string Destination { get; internal set; }
            public string FilePath { get; internal set; }
        }

        public static List<PrintedJob> PrintedJobs { get; private set; }

        internal static void Spool(string jobName, string html)
        {
            Directory.CreateDirectory(PrintDir);
            var images = Regex.Matches(html ?? "", @"<img\b[^>]*?\bsrc\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase)
                .Select(m => Path.GetFileName(m.Groups[1].Value)).ToList();
            var destination = PrinterSsid != "" && WifiConnected == PrinterSsid ? "printer " + PrinterSsid : "PDF";
            var n = Directory.GetFiles(PrintDir, "*.html").Length + 1;
            var path = Path.Combine(PrintDir, $"{jobName}-{n}.html");
            File.WriteAllText(path, html ?? "");
            File.WriteAllLines(Path.ChangeExtension(path, ".job"),
                new[] { "job: " + jobName, "destination: " + destination }.Concat(images.Select(i => "image: " + i)));
            lock (PrintedJobs)
                PrintedJobs.Add(new PrintedJob { Name = jobName, Html = html, Images = images, Destination = destination, FilePath = path });
            Print($"[print] {jobName} -> {destination}: {path}");
        }
    }
}
