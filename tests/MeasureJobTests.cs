using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using PlateStandIn;
using Plugin.Connectivity;
using Teltenix.Moss.Droid.Services;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.MeasureCarousel;
using Teltenix.Moss.UI.MeasureDynamic;
using Teltenix.Moss.UI.MeasurePosturo;
using Teltenix.Moss.UI.MeasureStatic;
using Teltenix.Moss.UI.Parameters;
using Teltenix.Moss.UI.PatientDetail;
using Teltenix.Moss.UI.Patients;
using Xamarin.Forms;
using Xunit;

namespace Teltenix.Moss.Tests
{
    /// <summary>The measure jobs and the plate commands of Parameters, through MainActivity against the plate stand-in.</summary>
    public class MeasureJobTests
    {
        /// <summary>
        /// The plate network's plain name; the stored settings hold it wrapped in quotes, and
        /// AndroidHost.WifiConnected is compared with it unquoted.
        /// </summary>
        const string PlateWifi = "MOSS_SVR_1";

        /// <summary>A logged-in user and one patient; the plate network stored (null: none), the networks in range and
        /// the one connected (null: none). As in a new app process, the plate socket is new and only this run's App
        /// hears connectivity changes.</summary>
        static Task<AppRun> StartApp(string storedPlateWifi, string connected, params string[] wifiInRange) => AppRun.Start(r =>
        {
            r.StoreUser();
            // Exactly one patient is stored: Open waits for a count of 1, and Analysis reads the
            // patient and its measure with Single.
            r.Store(StorageNameConst.Patients, new List<Patient> { new Patient { Id = Guid.NewGuid(), FirstName = "Jean", LastName = "Martin", LastVisit = DateTime.Now } });
            // With no names passed, no network is in range, as in the Parameters test.
            AndroidHost.WifiNetworks.AddRange(wifiInRange);
            if (storedPlateWifi != null) // as the app stores it: Android's name, in quotes
                r.Store(StorageNameConst.PlateSettings, new PlateSettings { IpAdresse = "127.0.0.1", PlateWifiSSID = "\"" + storedPlateWifi + "\"" });
            if (connected != null)
                AndroidHost.JoinWifi(connected);
        });

        static void FreshSocket()
        {
            var settings = App.CurrentContext.CurrentPlateSettings;
            App.CurrentContext.CurrentPlateSettings = new PlateSettings { IpAdresse = "127.0.0.1" };
            DependencyService.RegisterSingleton<IConnectivitySocket>(new ConnectivitySocket());
            App.CurrentContext.CurrentPlateSettings = settings;
        }

        static PlateServer StartPlate()
        {
            // The server's text log is discarded; the tests read server.LogLines instead.
            var server = new PlateServer(TextWriter.Null);
            server.Start(5001);
            return server;
        }

        /// <summary>Ends the app's plate link (as leaving a measure page does), then the plate; leaves a new socket
        /// for the next run.</summary>
        static void StopPlate(PlateServer server)
        {
            // The app's link is stopped before the server, so the socket ends its own connection
            // instead of seeing the server drop it.
            DependencyService.Get<IConnectivitySocket>().Stop();
            server?.Stop();
            FreshSocket();
        }

        /// <summary>Opens the patient's detail page from the list and runs one of its create commands.</summary>
        static async Task Open(AppRun app, Func<PatientDetailViewModel, Command> create)
        {
            var (_, patients) = await app.Shown<PatientsView, PatientsViewModel>();
            // The patients list fills after the page appears, so Patients[0] is only read once the
            // count reaches 1.
            await app.Until(() => patients.Patients?.Count == 1);
            await app.Main(() => patients.GoToPatientCmd.Execute(patients.Patients[0]));
            var (_, detail) = await app.Shown<PatientDetailView, PatientDetailViewModel>();
            // The create command runs on the main loop, as every view model call in these tests
            // does.
            await app.Main(() => create(detail).Execute(null));
        }

        /// <summary>Waits for the analysis carousel and its full load (it loads the measures in the background),
        /// then returns the stored measure with its captures.</summary>
        static async Task<(Measure, List<Capture>)> Analysis(AppRun app)
        {
            var (_, carousel) = await app.Shown<MeasureCarouselView, MeasureCarouselViewModel>(20);
            // DelPrintEnable together with one loaded measure marks the end of the background
            // load, with a 20 s limit.
            await app.Until(() => carousel.DelPrintEnable && carousel.Measures?.Count == 1, 20, "analysis loaded");
            // Single fails the test if the save stored no measure or more than one.
            var measure = app.Read<List<Patient>>(StorageNameConst.Patients).Single().Measures.Single();
            // The captures live in a file named by the measure's Id inside the captures folder.
            return (measure, app.Read<List<Capture>>(Path.Combine(StorageNameConst.Captures, measure.Id.ToString())));
        }

        /// <summary>The capture's board snapshot is a JPEG in the illustrations folder.</summary>
        static bool BoardSaved(AppRun app, Capture c)
        {
            var path = Path.Combine(app.DataDir, StorageNameConst.Captures, c.BoardFilename);
            // FF D8 is the JPEG start-of-image marker, so only the first two bytes are read.
            return File.Exists(path) && File.ReadAllBytes(path).Take(2).SequenceEqual(new byte[] { 0xFF, 0xD8 });
        }

        [Fact]
        public async Task Static_WifiChosenPlateAskedLivePreviewSavedAndAnalysisOpens()
        {
            // No plate network is stored and none is connected, so the app opens the Wi-Fi
            // settings and then stores the chosen network.
            var server = StartPlate();
            try
            {
                await using var app = await StartApp(null, null, PlateWifi);
                await Open(app, d => d.CreateStaticCmd);
                var (_, vm) = await app.Shown<MeasureStaticView, MeasureStaticViewModel>();
                await app.Until(() => app.Printed("[wifi] settings opened"));
                await app.Until(() => app.Read<PlateSettings>(StorageNameConst.PlateSettings).PlateWifiSSID == "\"" + PlateWifi + "\"", 15, "plate network stored");
                await app.Until(() => vm.Readytowork && vm.BoardSource?.CurrentFrame?.Data.Cast<byte>().Max() > 0, 15, "live frames");
                var plate = App.CurrentContext.CurrentPlateSettings;
                Assert.Equal((19, 2, 48, 48), (plate.PlateType, plate.Distributor, plate.NbLigne, plate.NbCol));

                var patients = app.Read<List<Patient>>(StorageNameConst.Patients);
                // With the patient missing from storage the save fails; the wait then needs both
                // the error alert and the save command enabled again before the list is restored
                // and the save is repeated.
                app.Store(StorageNameConst.Patients, new List<Patient>()); // the patient is not in storage: the save fails
                await app.Main(() => vm.SaveMeasureCmd.Execute(null));
                await app.Until(() => app.Printed("[alert] " + Traduction.Traduire("erreur") + ": ") && vm.SaveMeasureCmd.CanExecute(null), 15, "failure shown, save enabled");
                app.Store(StorageNameConst.Patients, patients);
                await app.Main(() => vm.SaveMeasureCmd.Execute(null));
                var (measure, captures) = await Analysis(app);
                Assert.Equal(MeasureType.Static, measure.Type);
                Assert.True(captures.Single().Frames.Single().MaxValue > 0);
                Assert.True(BoardSaved(app, captures[0]));
            }
            finally { StopPlate(server); }
        }

        [Fact]
        public async Task Static_PlateNotAnsweringAlerts()
        {
            // No server is started, so nothing answers on the port; StopPlate(null) still stops
            // the socket and registers a new one.
            try
            {
                // The plate network is stored, connected and in range, so the app goes straight to
                // asking the plate.
                await using var app = await StartApp(PlateWifi, PlateWifi, PlateWifi);
                await Open(app, d => d.CreateStaticCmd);
                var (_, vm) = await app.Shown<MeasureStaticView, MeasureStaticViewModel>();
                await app.Until(() => app.Printed("[alert] " + Traduction.Traduire("erreur") + ": " + Traduction.Traduire("platerepondpas")), 10, "alert");
                // After the alert the page never becomes ready.
                Assert.False(vm.Readytowork);
            }
            finally { StopPlate(null); }
        }

        [Fact]
        public async Task Dynamic_SettingsStoredLeftRetryRightStoredAndAnalysisOpens()
        {
            var server = StartPlate();
            try
            {
                await using var app = await StartApp(PlateWifi, null, PlateWifi); // the app joins it (ForceChoiceSSID)
                await Open(app, d => d.CreateDynamicCmd);
                var (_, vm) = await app.Shown<MeasureDynamicView, MeasureDynamicViewModel>();
                // SettingsText set means the stored dynamic settings were read; the page must also
                // be ready before they are changed.
                await app.Until(() => vm.Readytowork && vm.SettingsText != null, 10, "plate ready");
                Assert.Equal(PlateWifi, AndroidHost.WifiConnected);
                await app.Main(() => vm.OpenParametersCmd.Execute(null));
                var (_, settings) = await app.Shown<SettingDynamicView, SettingDynamicViewModel>();
                // Both choices are set and validated in one main-loop call, so the page never sees
                // only one of them changed.
                await app.Main(() => { settings.DurationSelected = "1 s"; settings.FrequencySelected = "200Hz"; settings.ValidParamCmd.Execute(null); });
                await app.Shown<MeasureDynamicView, MeasureDynamicViewModel>();
                var stored = app.Read<SettingMeasure>(StorageNameConst.SettingDynamic);
                // The strings "1 s" and "200Hz" are stored as the numbers 1 and 200.
                Assert.Equal((1, 200), (stored.Duration, stored.Freq));

                // One take: after start, the valid button and a board file name appear, and a
                // position past 1 shows the downloaded frames are being replayed.
                async Task Record()
                {
                    await app.Main(() => vm.StartMeasureCmd.Execute(null));
                    await app.Until(() => vm.ValidButtonVisibility && vm.BoardFilename != null && vm.CurrentPosition > 1, 15, "take downloaded and replayed");
                }
                await Record();
                // Retry returns to the first-foot register step, so the left foot is recorded
                // again.
                await app.Main(() => vm.RetryMeasureCmd.Execute(null));
                Assert.True(vm.FirstFootRegisterButtonVisibility);
                await Record();
                await app.Main(() => vm.NextMeasureCmd.Execute(null));
                // Next moves on to the right foot, whose label is the translated "piedd" text.
                await app.Until(() => vm.FirstFootRegisterButtonVisibility && vm.LabelText == Traduction.Traduire("piedd"));
                await Record();
                await app.Main(() => vm.NextMeasureCmd.Execute(null));

                var (measure, captures) = await Analysis(app);
                Assert.Equal((MeasureType.Dynamic, 1, 200), (measure.Type, measure.Duration, measure.Freq));
                Assert.Equal(2, captures.Count);
                // Each capture holds more than one frame and its own board JPEG, and the two file
                // names differ.
                Assert.All(captures, c => Assert.True(c.Frames.Count > 1 && BoardSaved(app, c)));
                Assert.NotEqual(captures[0].BoardFilename, captures[1].BoardFilename);
                // Three recordings (left, its retry and right) each asked the plate for dynamic
                // frames, though only two captures are stored.
                Assert.Equal(3, server.LogLines.Count(l => l.Contains(" dynamic frames of the ")));
            }
            finally { StopPlate(server); }
        }

        [Fact]
        public async Task Posturo_SettingsStoredTimedRecordingDownloadedStoredAndAnalysisOpens()
        {
            var server = StartPlate();
            try
            {
                await using var app = await StartApp(PlateWifi, null, PlateWifi); // the app joins it (ForceChoiceSSID)
                await Open(app, d => d.CreatePosturoCmd);
                var (_, vm) = await app.Shown<MeasurePosturoView, MeasurePosturoViewModel>();
                await app.Until(() => vm.Readytowork && vm.SettingsText != null, 10, "plate ready");
                Assert.Equal(PlateWifi, AndroidHost.WifiConnected);
                await app.Main(() => vm.OpenParametersCmd.Execute(null));
                var (_, settings) = await app.Shown<SettingPosturoView, SettingPosturoViewModel>();
                // The live source is kept so the wait below can see that returning from the
                // settings built a new one.
                var live = vm.BoardSource;
                await app.Main(() => { settings.DurationSelected = "5 s"; settings.FrequencySelected = "10Hz"; settings.ValidParamCmd.Execute(null); });
                await app.Shown<MeasurePosturoView, MeasurePosturoViewModel>();
                await app.Until(() => vm.BoardSource != live && vm.BoardSource.CurrentFrame?.Data.Cast<byte>().Max() > 0, 10, "live view back");
                var stored = app.Read<SettingMeasure>(StorageNameConst.SettingPosturo);
                Assert.Equal((5, 10), (stored.Duration, stored.Freq));

                var timer = new List<string>();
                // Subscribed before the start so that every countdown value and the saving text
                // are recorded in order.
                vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.TextTimer)) timer.Add(vm.TextTimer); };
                await app.Main(() => vm.StartMeasureCmd.Execute(null));
                var (measure, captures) = await Analysis(app);
                // A 5 s recording counts down from 5 to 1 before the saving text appears.
                Assert.Equal(new[] { "5", "4", "3", "2", "1" }, timer.Take(5));
                Assert.Contains(Traduction.Traduire("saving"), timer);
                Assert.Equal((MeasureType.Posturo, 5, 10), (measure.Type, measure.Duration, measure.Freq));
                Assert.Equal(1 + 50, captures.Single().Frames.Count); // 100 frames at 20 Hz, every 2nd kept, + the summary
                Assert.True(BoardSaved(app, captures[0]));
            }
            finally { StopPlate(server); }
        }

        [Fact]
        public async Task Parameters_IpPresetsStoredAndReread_SleepAndUnlockReachThePlate()
        {
            var server = StartPlate();
            try
            {
                // No stored network, none connected and none in range: the Parameters page works
                // over the loopback address without them.
                await using var app = await StartApp(null, null);
                var (_, patients) = await app.Shown<PatientsView, PatientsViewModel>();
                await app.Until(() => patients.IsLoaded);
                await app.Main(() => patients.GoToParametersCmd.Execute(null));
                var (_, vm) = await app.Shown<ParametersView, ParametersViewModel>();
                var socket = DependencyService.Get<IConnectivitySocket>();
                // The socket's private _ip field is read by reflection to check which address it
                // would connect to.
                var ip = typeof(ConnectivitySocket).GetField("_ip", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.Equal(205, socket.AskVersionSynch()); // a plate link open, which the presets close
                foreach (var (preset, address) in new[] { (vm.ip1Cmd, "192.168.0.1"), (vm.ip40Cmd, "192.168.40.40") })
                {
                    // Info alerts are counted before each preset, so the wait detects the one that
                    // preset raises.
                    var infos = AndroidHost.Output.Count(l => l.StartsWith("[alert] " + Traduction.Traduire("infos")));
                    try
                    {
                        await app.Main(() => preset.Execute(null));
                        await app.Until(() => AndroidHost.Output.Count(l => l.StartsWith("[alert] " + Traduction.Traduire("infos"))) > infos);
                        Assert.Equal(address, app.Read<PlateSettings>(StorageNameConst.PlateSettings).IpAdresse);
                        Assert.Equal(address, ip.GetValue(socket).ToString());
                    }
                    finally
                    {
                        App.CurrentContext.CurrentPlateSettings.IpAdresse = "127.0.0.1";
                        await DependencyService.Get<StorageService>().SaveObject(App.CurrentContext.CurrentPlateSettings, StorageNameConst.PlateSettings);
                        socket.ReinitIP();
                    }
                }
                Assert.Equal("127.0.0.1", app.Read<PlateSettings>(StorageNameConst.PlateSettings).IpAdresse);
                Assert.Equal(205, socket.AskVersionSynch()); // the next query opens a new link
                socket.Stop(); // as leaving a measure page does

                await app.Main(() => vm.SleepCmd.Execute(null));
                await app.Until(() => server.IsAsleep, 10, "plate asleep");
                // The line logging the sleep command received is split on spaces, and its third
                // field is the connection's id.
                var link = server.LogLines.First(l => l.EndsWith("<- 11 FF")).Split(' ')[2]; // "#N", the connection that slept
                await app.Main(() => vm.UnlockplateCmd.Execute(null));
                // Unlocking makes the app drop the sleeping link first.
                await app.Until(() => server.LogLines.Any(l => l.EndsWith(link + " disconnected")), 10, "plate link dropped");
                // The stop command must then arrive on another connection, so lines containing the
                // old id are excluded.
                await app.Until(() => server.LogLines.Any(l => !l.Contains(link + " ") && l.EndsWith("<- 0E 00 00 00 00 00 00 00 00 01 FF")), 10, "stop sent on a new link");
            }
            finally { StopPlate(server); }
        }

        [Fact]
        public async Task Connectivity_JoiningThePlateNetworkMakesTheOpenMeasurePageCheckThePlate()
        {
            var server = StartPlate();
            try
            {
                // The plate network is stored, but only HOME is in range and connected, so the
                // measure page cannot reach the plate at first.
                await using var app = await StartApp(PlateWifi, "HOME", "HOME");
                await Open(app, d => d.CreateDynamicCmd);
                var (_, vm) = await app.Shown<MeasureDynamicView, MeasureDynamicViewModel>();
                await app.Until(() => vm.SettingsText != null);
                Assert.False(vm.Readytowork);
                Assert.DoesNotContain(server.LogLines, l => l.EndsWith("<- 0A 08 16 FF"));
                // The network is added and joined on the main loop, so the connectivity change
                // reaches the open page as it would in the app.
                await app.Main(() => { AndroidHost.WifiNetworks.Add(PlateWifi); AndroidHost.JoinWifi(PlateWifi); });
                await app.Until(() => vm.Readytowork, 10, "plate checked");
                Assert.Contains(server.LogLines, l => l.EndsWith("<- 0A 08 16 FF"));
            }
            finally { StopPlate(server); }
        }
    }
}
