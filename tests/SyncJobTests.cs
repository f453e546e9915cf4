/*
 * Drives the running app through its sync modal end to end and checks what leaves the device. Each
 * test starts the app with a logged-in user and two patients, attaches a measure to Ana through
 * PatientService's non-public AddMeasure, taps Sync, and then follows one route: a USB export to
 * Synch.json in shared storage, or the badge route, which scans QR PNGs, compares Wi-Fi networks
 * and sends the JSON to a local TCP listener acting as the PC. Both routes end with the deletion
 * question, and the tests check the stored patient list and the Captures folder. The helpers share
 * static AndroidHost settings, so each test sets them before the action that reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json;
using SkiaSharp;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.Patients;
using Teltenix.Moss.UI.Sync;
using Xamarin.Forms;
using Xunit;
using Frame = Teltenix.Moss.Models.Frame;

namespace Teltenix.Moss.Tests
{
    /// <summary>Jobs of the sync modal (Sync button of the patients page): export over USB and send by badge.</summary>
    public class SyncJobTests
    {
        /// <summary>
        /// SSID named by every generated badge; the Wi-Fi list and the Wi-Fi settings choice use
        /// the same value so the device can join the badge's network.
        /// </summary>
        const string Office = "CABINET_PC";
        /// <summary>
        /// Test three moves this permission between the granted and denied sets.
        /// </summary>
        static readonly string Storage = AndroidHost.FullPermissionName("WRITE_EXTERNAL_STORAGE");
        /// <summary>
        /// Written as both the photo and the board file; the export must carry these bytes
        /// base64-encoded as the capture's Media.
        /// </summary>
        static readonly byte[] Photo = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };

        [Fact]
        public async Task Usb_ExportsMeasuresToSynchJson_ThenNoKeepsAllData_YesClearsPatientsAndFiles()
        {
            await using var app = await Start();
            var (vm, measure) = await Ready(app);
            var export = Path.Combine(AndroidHost.SharedDir, "Synch.json");
            // One app runs twice, answering No and then Yes; the No pass must keep both patients
            // and all three capture files so the Yes pass still has data to export and clear.
            foreach (var delete in new[] { false, true })
            {
                var sync = await OpenSync(app, vm);
                // Queued before the command because the deletion alert appears while the export
                // command runs.
                AndroidHost.AnswerNextAlert(delete);
                await app.Main(() => sync.USBSyncCmd.Execute(null));
                await app.Shown<PatientsView, PatientsViewModel>(); // the modal closes after the question
                Assert.True(app.Printed("[alert] " + Traduction.Traduire("del")));
                AssertHoldsTheMeasure(File.ReadAllText(export), measure);
                // No keeps 2 patients, Yes leaves 0.
                Assert.Equal(delete ? 0 : 2, app.Read<List<Patient>>(StorageNameConst.Patients).Count);
                // The file named after the measure Id exists after AddMeasure and must be gone
                // only after Yes.
                Assert.All(new[] { "photo.jpg", "board.jpg", measure.Id.ToString() }, f => Assert.Equal(!delete, File.Exists(Path.Combine(app.DataDir, "Captures", f))));
            }
            // After Yes, the patients page reloads its list and shows no patient.
            await app.Until(() => vm.HasNoPatient, what: "list reloaded empty");
        }

        [Fact]
        public async Task Badge_OffItsNetworkOffersChangeWifi_OnItSendsTheMeasuresToThePcAndClears()
        {
            // Started before the app so the chosen port can be encoded into each badge.
            var pc = Listen(out var port);
            try
            {
                // Stays pending until the app connects; the check before the Wi-Fi change proves
                // nothing was sent from the wrong network.
                var received = Receive(pc);
                await using var app = await Start(() => AndroidHost.WifiNetworks.AddRange(new[] { Office, "GUEST" }));
                // 51 × 40 = 2040 frames make a payload large enough that the reader's delay in
                // Receive matters.
                var (vm, measure) = await Ready(app, 51 * 40); // the longest posturo: 51 s at 40 Hz
                Badge(app, "badge.png", port);
                var sync = await OpenSync(app, vm);
                await app.Until(() => sync.ChangeWifiIsVisible && sync.Text == Traduction.Traduire("notWifiConnect"), what: "no Wi-Fi message");
                // The text "hello" is not badge JSON, so it is ignored and the scan prompt
                // returns.
                Badge(app, "not-a-badge.png", port, "hello"); // another QR code: scanning goes on
                await app.Until(() => sync.Text == Traduction.Traduire("scansoft"), what: "scan prompt again");

                AndroidHost.JoinWifi("GUEST");
                Badge(app, "badge-again.png", port); // the badge held up again, on another network
                // The message is the connectTo text, the badge SSID and a closing quote.
                await app.Until(() => sync.Text == Traduction.Traduire("connectTo") + Office + "'", what: "other network message");
                Assert.False(received.IsCompleted);

                // The Wi-Fi manager will pick Office; opening it closes the modal back to the
                // patients page.
                AndroidHost.WifiSettingsChoice = Office;
                await app.Main(() => sync.OpenWifiManagerCmd.Execute(null)); // the change-Wi-Fi button
                await app.Shown<PatientsView, PatientsViewModel>();
                await app.Until(() => AndroidHost.WifiConnected == Office, what: "badge network joined");

                await OpenSync(app, vm); // scanned again, now on the badge's network
                // Bounded at 20 s so a send that never happens fails instead of hanging.
                var sent = await received.WaitAsync(TimeSpan.FromSeconds(20));
                AssertHoldsTheMeasure(sent, measure);
                await app.Until(() => vm.HasNoPatient, 15, "cleared after the deletion question");
                Assert.Empty(app.Read<List<Patient>>(StorageNameConst.Patients));
                Assert.False(File.Exists(Path.Combine(app.DataDir, "Captures", "photo.jpg")));
            }
            finally { pc.Stop(); }
        }

        [Fact]
        public async Task Usb_StoragePermissionAskedAgain_RefusedOrUnwritableExportsNothingAndKeepsData_GrantedExports()
        {
            await using var app = await Start();
            var (vm, measure) = await Ready(app);
            var sync = await OpenSync(app, vm);
            // Runs on the main thread, removing under a lock on the granted set and adding to the
            // denied set, so the next permission request is refused.
            await app.Main(() => { lock (AndroidHost.GrantedPermissions) AndroidHost.GrantedPermissions.Remove(Storage); AndroidHost.DeniedPermissions.Add(Storage); }); // revoked in the settings
            await app.Main(() => sync.USBSyncCmd.Execute(null));
            // Refusal must print the denial and leave the Sync button enabled again with SyncOk
            // false.
            await app.Until(() => app.Printed("[permission] " + Storage + ": denied") && sync.SyncButen && !sync.SyncOk, 30, "refused");
            Assert.False(File.Exists(Path.Combine(AndroidHost.SharedDir, "Synch.json")));

            await app.Main(() => AndroidHost.DeniedPermissions.Remove(Storage));
            var shared = AndroidHost.SharedDir;
            // A plain file at the new SharedDir path means Synch.json cannot be written under it.
            File.WriteAllText(AndroidHost.SharedDir = Path.Combine(app.Root, "full"), ""); // shared storage not writable
            await app.Main(() => sync.USBSyncCmd.Execute(null));
            // The failed write closes the modal without the deletion alert, so both patients
            // remain.
            await app.Shown<PatientsView, PatientsViewModel>(15); // closed without offering to delete
            Assert.False(app.Printed("[alert] " + Traduction.Traduire("del")));
            Assert.Equal(2, app.Read<List<Patient>>(StorageNameConst.Patients).Count);
            // Restores the writable directory before the final export, which answers No.
            AndroidHost.SharedDir = shared;
            sync = await OpenSync(app, vm);
            AndroidHost.AnswerNextAlert(false);
            await app.Main(() => sync.USBSyncCmd.Execute(null));
            await app.Shown<PatientsView, PatientsViewModel>(15);
            AssertHoldsTheMeasure(File.ReadAllText(Path.Combine(AndroidHost.SharedDir, "Synch.json")), measure);
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>A logged-in user and two patients; Ana gets a measure once the list shows (Ready).</summary>
        static Task<AppRun> Start(Action more = null) => AppRun.Start(r =>
        {
            r.StoreUser();
            r.Store(StorageNameConst.Patients, new List<Patient>
            {
                new Patient { Id = Guid.NewGuid(), FirstName = "Ana", LastName = "Lopez", LastVisit = DateTime.Now },
                new Patient { Id = Guid.NewGuid(), FirstName = "Bob", LastName = "Ray", LastVisit = DateTime.Now.AddDays(-1) },
            });
            // Runs last, after the user and patients are stored.
            more?.Invoke();
        });

        /// <summary>Adds a measure to Ana through PatientService.AddMeasure: its frames (plate-sized), a photo and a board image.</summary>
        static async Task<(PatientsViewModel, Measure)> Ready(AppRun app, int frames = 1)
        {
            // Waits until the list shows and Sync can execute, so the measure is added to a loaded
            // page.
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.HasPatient && vm.SyncCmd.CanExecute(null), what: "patients listed");
            var folder = Path.Combine(app.DataDir, "Captures");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), Photo);
            File.WriteAllBytes(Path.Combine(folder, "board.jpg"), Photo);
            var measure = new Measure
            {
                Id = Guid.NewGuid(), Type = MeasureType.Static, Date = DateTime.Now,
                Captures = new List<Capture> { new Capture { MediaFilename = "photo.jpg", BoardFilename = "board.jpg", Frames = Enumerable.Range(0, frames).Select(k =>
                {
                    // Data is filled row by row: index i goes to row i / NbCol and column i %
                    // NbCol with value (k·7 + i·3) % 251, for example frame 1 at index 2 gives (7
                    // + 6) % 251 = 13, so swapped or truncated frames fail the comparison.
                    var frame = new Frame();
                    for (int i = 0; i < frame.Data.Length; i++)
                        frame.Data[i / frame.NbCol, i % frame.NbCol] = (byte)((k * 7 + i * 3) % 251);
                    return frame;
                }).ToList() } },
            };
            var service = DependencyService.Get<PatientService>();
            var ana = (await service.GetPatients()).Single(p => p.FirstName == "Ana");
            // AddMeasure is non-public, so it is found by reflection and its returned Task is cast
            // and awaited.
            await (Task)typeof(PatientService).GetMethod("AddMeasure", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { ana.Id, measure });
            return (vm, measure);
        }

        /// <summary>Taps Sync on the patients page and waits for the sync modal.</summary>
        static async Task<SyncScanViewModel> OpenSync(AppRun app, PatientsViewModel vm)
        {
            await app.Main(() => vm.SyncCmd.Execute(null));
            return (await app.Shown<SyncScanView, SyncScanViewModel>()).Item2;
        }

        /// <summary>The JSON lists only Ana (Bob has no measure) with the measure's frame and photo.</summary>
        static void AssertHoldsTheMeasure(string json, Measure measure)
        {
            var patient = Assert.Single(JsonConvert.DeserializeObject<List<Patient>>(json));
            Assert.Equal("Ana", patient.FirstName);
            var m = Assert.Single(patient.Measures);
            Assert.Equal(measure.Id, m.Id);
            var capture = Assert.Single(m.CapturesDTO);
            // Compares JSON text, so every frame's values and their order must survive the export.
            Assert.Equal(JsonConvert.SerializeObject(measure.Captures[0].Frames.Select(f => f.Data)), JsonConvert.SerializeObject(capture.Frames));
            Assert.Equal(Convert.ToBase64String(Photo), capture.Media);
        }

        /// <summary>A QR badge as the PC shows it (or a QR code of the text), written as a PNG into the camera stand-in's folder.</summary>
        static void Badge(AppRun app, string name, int port, string text = null)
        {
            // The default badge text points at loopback and the listener's port, with the Office
            // SSID.
            text ??= JsonConvert.SerializeObject(new ScanInformation { SSID = Office, IP = "127.0.0.1", Port = port.ToString(), PCName = "PC", SoftwareVersion = "1", SecretKey = "k" });
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 2 } };
            var pixels = writer.Write(text);
            // Bgra8888 matches the layout of the writer's raw pixel bytes, which are copied
            // straight into the bitmap.
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            // The PNG is written under app.Root first and then moved, so the scanned folder only
            // receives a finished file.
            var temp = Path.Combine(app.Root, name);
            using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(temp, png.ToArray());
            File.Move(temp, Path.Combine(Environment.GetEnvironmentVariable("MOSS_CAMERA_DIR"), name));
        }

        /// <summary>The PC: a listener on 127.0.0.1 at a free port the app can take (OnTimeDataSend reads it as an Int16).</summary>
        static TcpListener Listen(out int port)
        {
            // Starts at 20000 plus the process id modulo 1000 and steps by 7 (pid 12345 tries
            // 20345, 20352, …); once the port reaches 32000 the SocketException escapes, keeping
            // ports below the Int16 maximum of 32767.
            for (port = 20000 + Environment.ProcessId % 1000; ; port += 7)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                try { listener.Start(); return listener; }
                catch (SocketException) when (port < 32000) { }
            }
        }

        static async Task<string> Receive(TcpListener listener)
        {
            using var client = await listener.AcceptTcpClientAsync();
            // The sender must keep writing until the reader drains the stream; this delay makes
            // one that does not wait lose data.
            await Task.Delay(500); // a busy PC: a sender that does not wait for it loses what the buffers cannot hold
            using var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            // Reads until the app closes the connection, so the whole JSON is returned.
            return await reader.ReadToEndAsync();
        }
    }
}
