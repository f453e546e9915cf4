/*
 * Drives the app end to end through the analysis carousel. Each test starts a fresh run with
 * stored plate settings and one patient, then builds measures the way the measure pages would and
 * stores them through PatientService's non-public AddMeasure. It then opens the patient detail and
 * selects the first measure to reach the carousel. Work on the UI goes through app.Main, and waits
 * go through app.Until with a limit and a message. Results are read back from storage
 * (StoredMeasures, StoredCaptures), from disk, from the print jobs AndroidHost records and from
 * pixels counted by Painted. Wi-Fi and printer state is fixed per test by environment variables
 * and AndroidHost settings made in the setup callback that Start passes to AppRun.Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using CarouselView.FormsPlugin.Abstractions;
using PlateStandIn;
using Teltenix.Moss.Controls;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.MeasureCarousel;
using Teltenix.Moss.UI.MeasureDynamic;
using Teltenix.Moss.UI.MeasurePosturo;
using Teltenix.Moss.UI.MeasureStatic;
using Teltenix.Moss.UI.ModalPhoto;
using Teltenix.Moss.UI.ModalPhotoViewer;
using Teltenix.Moss.UI.ModalVideoViewer;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Teltenix.Moss.UI.PatientDetail;
using Xamarin.Forms;
using Xunit;
using Frame = Teltenix.Moss.Models.Frame;

namespace Teltenix.Moss.Tests
{
    /// <summary>Jobs of the analysis carousel: measures stored through PatientService, opened from the patient detail.</summary>
    public class AnalysisJobTests
    {
        [Fact]
        public async Task Carousel_ShowsEachMeasureWithItsFiguresAndPictures_AndReplayMovesThePosition()
        {
            await using var app = await Start();
            // Stored in the order static, dynamic, posturo with each one a minute older than the
            // last, so newest-first order keeps them at carousel positions 0, 1 and 2.
            var (page, vm) = await OpenCarousel(app, MeasureType.Static, MeasureType.Dynamic, MeasureType.Posturo);
            var carousel = await app.Main(() => Find<CarouselViewControl>(page).Single());
            var shown = new List<object>();
            foreach (var (index, type) in new[] { (0, typeof(AnalyseStaticViewModel)), (1, typeof(AnalyseDynamicViewModel)), (2, typeof(AnalysePosturoViewModel)) })
            {
                // The wait requires both the view model's Position and the type of the page bound
                // in the carousel to follow the control, so a lag on either side fails with the
                // type's name.
                await app.Main(() => carousel.Position = index); // the user swipes
                await app.Until(() => vm.Position == index && carousel.Content?.BindingContext?.GetType() == type, 10, type.Name + " shown");
                var item = await app.Main(() => carousel.Content.BindingContext);
                shown.Add(item);
                // The board picture (static: the stored snapshot; dynamic, posturo: the frames) paints.
                Assert.True(await app.Main(() => Find<SKCanvasView>(carousel.Content).Where(v => v.IsVisible && !(v is BoardPressure)).Max(Painted)) > 1000);
                // The figures of the first foot, as the analysis computes them from the stored frames.
                var surface = item is AnalyseStaticViewModel st ? st.Frame.SurfaceLeft.ToString() : (string)item.GetType().GetProperty("SurfaceLeft").GetValue(item);
                Assert.NotEqual("-", surface);
                Assert.Contains(await app.Main(() => Find<Label>(carousel.Content).Select(l => l.Text).ToList()), t => t == $"S : {surface} cm²");
            }
            // Element-wise equality: the carousel's items are the page models that were shown, in
            // position order.
            Assert.Equal(vm.Measures, shown);
            // Replay: the dynamic and posturo positions move on while playing.
            foreach (var item in shown.Skip(1))
            {
                // StartPauseCmd and CurrentPosition are read by reflection so one loop serves both
                // page types; a position above 2 shows the replay advanced several frames by
                // itself.
                await app.Main(() => ((Command)item.GetType().GetProperty("StartPauseCmd").GetValue(item)).Execute(null));
                await app.Until(() => (int)item.GetType().GetProperty("CurrentPosition").GetValue(item) > 2, 10, "replay");
            }
        }

        [Fact]
        public async Task Note_IsSavedAfterItsDelay()
        {
            await using var app = await Start();
            var (_, vm) = await OpenCarousel(app, MeasureType.Static, MeasureType.Dynamic, MeasureType.Posturo);
            var notes = new[] { "Hallux valgus", "Rolls in", "Sways left" };
            for (int i = 0; i < 3; i++)
            {
                // The position moves first so each note goes to the page now current.
                await app.Main(() => vm.Position = i);
                // The prefix and then the full text are set back to back, as quick typing would;
                // only the final value may reach storage.
                foreach (var typed in new[] { notes[i].Substring(0, 4), notes[i] }) // typed: the last text is saved
                    await app.Main(() => vm.Measures[i].GetType().GetProperty("Note").SetValue(vm.Measures[i], typed));
                // Storage is read at once, so a save on each keystroke would fail here.
                Assert.Null(StoredMeasures(app)[i].Note); // not before the delay
                await app.Until(() => StoredMeasures(app)[i].Note == notes[i], 10, "note saved");
            }
            // Each note lands on its own measure, in stored order, which is the carousel order.
            Assert.Equal(notes, StoredMeasures(app).Select(m => m.Note));
        }

        [Fact]
        public async Task Delete_FromTheCarousel_RemovesTheMeasureAndItsFiles()
        {
            // A stored print SSID of "PDF" sends the print straight to PDF, as the PDF-choice test
            // shows that choice being stored.
            await using var app = await Start(printSsid: "PDF");
            var (_, vm) = await OpenCarousel(app, MeasureType.Static, MeasureType.Dynamic);
            // The Measure object is kept so its file names can be built after printing has set the
            // white pictures on it.
            var doomed = ((AnalyseDynamicViewModel)vm.Measures[1]).Measure;
            await app.Main(() => vm.Position = 1);
            await app.Main(() => vm.PrintCmd.Execute(null)); // printed first: its white pictures are its files too
            await app.Until(() => AndroidHost.PrintedJobs.Count == 1, 20, "job spooled");
            // Covers each capture's board snapshot, the capture list stored under the measure's Id
            // in Captures, and both white pictures of a dynamic print; all must exist first, so
            // their absence afterwards proves the delete removed them.
            var files = doomed.Captures.Select(c => c.BoardFilename).Append(doomed.Id.ToString()).Select(f => Path.Combine(app.DataDir, "Captures", f))
                .Concat(new[] { doomed.WhitePictureOne, doomed.WhitePictureTwo }).ToList();
            Assert.All(files, f => Assert.True(File.Exists(f)));
            await app.Main(() => vm.DeleteCmd.Execute(null));
            // DelPrintEnable on again with one measure left marks the reload as done.
            await app.Until(() => vm.DelPrintEnable && vm.Measures.Count == 1, 10, "carousel reloaded");
            Assert.All(files, f => Assert.False(File.Exists(f), f));
            Assert.Equal(new[] { MeasureType.Static }, StoredMeasures(app).Select(m => m.Type));
            Assert.IsType<AnalyseStaticViewModel>(vm.Measures[0]);
        }

        [Fact]
        public async Task Print_EachKindOfMeasure_OnThePrinterNetwork()
        {
            // The connected network is "Printer-1" and no in-range list is given, so Start also
            // makes it the printer SSID; with the quoted SSID stored, each print goes to the
            // printer without a choice.
            await using var app = await Start(printSsid: "\"Printer-1\"", wifi: "Printer-1");
            var (_, vm) = await OpenCarousel(app, MeasureType.Static, MeasureType.Dynamic, MeasureType.Posturo);
            for (int i = 0; i < 3; i++)
            {
                await app.Main(() => vm.Position = i);
                await app.Main(() => vm.PrintCmd.Execute(null));
                // Jobs accumulate across the loop, so job i is the one for position i.
                await app.Until(() => AndroidHost.PrintedJobs.Count == i + 1, 20, "job spooled");
                var job = AndroidHost.PrintedJobs[i];
                var measure = StoredMeasures(app)[i];
                Assert.Equal("printer Printer-1", job.Destination);
                Assert.Contains("<b>Ana Lopez</b>", job.Html);
                // Any remaining {Word} in the HTML would be a template key left unfilled.
                Assert.DoesNotMatch(@"\{\w+\}", job.Html); // every key of the template filled
                var surface = vm.Measures[i] is AnalyseStaticViewModel st ? st.Frame.SurfaceLeft.ToString() : (string)vm.Measures[i].GetType().GetProperty("SurfaceLeft").GetValue(vm.Measures[i]);
                Assert.Contains($"S : {surface} cm²", job.Html);
                // The white pictures: made, stored on the measure and named by the page.
                var white = new[] { measure.WhitePictureOne, measure.WhitePictureTwo }.Where(w => w != null).ToList();
                // A dynamic measure has two captures and gets two white pictures; static and
                // posturo get one and leave WhitePictureTwo null.
                Assert.Equal(measure.Type == MeasureType.Dynamic ? 2 : 1, white.Count);
                // Each white file exists, and the job's Images list names it by file name only.
                Assert.All(white, w => { Assert.True(File.Exists(w)); Assert.Contains(Path.GetFileName(w), job.Images); });
                Assert.True(File.Exists(job.FilePath));
                if (vm.Measures[i] is AnalyseDynamicViewModel dyn)
                {
                    // Each foot's picture in its own column ("Gauche" first); P.Moy is the weight over the contact area,
                    // scaled by the frame's load against the heaviest frame of its capture.
                    Assert.Contains($"<td><img src=\"file://{measure.WhitePictureOne}\" width=\"200\" /></td><td><img src=\"file://{measure.WhitePictureTwo}\"", job.Html);
                    foreach (var source in new[] { dyn.BoardSourceLeft, dyn.BoardSourceRight })
                    {
                        // The expected figure is rebuilt from the frame the page is showing at
                        // CurrentPosition.
                        var shown = source.Frames[dyn.CurrentPosition];
                        // 62000 is the patient's stored weight of 62 times 1000; Skip(1) drops the
                        // ultimate frame MakeMeasure puts at index 0. Example: Surface 100, somme
                        // 50, heaviest somme 100 gives round(62000 / 100 * 50 / 100) = 310.
                        var average = Math.Round(62000d / shown.Surface * shown.somme / source.Frames.Skip(1).Max(f => f.somme));
                        Assert.Contains($"<td>P.Moy : {average} g/cm²", job.Html);
                    }
                }
            }
        }

        [Fact]
        public async Task Print_WithoutPrinterNetwork_ThePdfChoice()
        {
            await using var app = await Start();
            var (_, vm) = await OpenCarousel(app, MeasureType.Static);
            await app.Main(() => vm.PrintCmd.Execute(null));
            // Without a printer network or a stored SSID, the first print only raises the choice
            // screen and spools nothing yet.
            Assert.True(vm.EcranBoutonWifi && vm.AskChoiceWifi); // the printer / PDF choice
            await app.Main(() => vm.SavePDFCmd.Execute(null));
            await app.Until(() => AndroidHost.PrintedJobs.Count == 1, 20, "job spooled");
            Assert.Equal("PDF", AndroidHost.PrintedJobs[0].Destination);
            // Choosing PDF stores "PDF" as the print SSID, so later prints skip the choice, and it
            // closes the choice screen.
            Assert.Equal("PDF", app.Read<PlateSettings>(StorageNameConst.PlateSettings).PrintSSID);
            Assert.False(vm.EcranBoutonWifi);
        }

        [Fact]
        public async Task Print_WithoutPrinterNetwork_ThePrinterWifiChoice()
        {
            // "Home" is connected and "Printer-1" is only in range, so Start leaves the printer
            // SSID unset; the test sets it, and the network the Wi-Fi settings screen will join.
            await using var app = await Start(wifi: "Home", inRange: "Printer-1");
            AndroidHost.PrinterSsid = "Printer-1";
            AndroidHost.WifiSettingsChoice = "Printer-1";
            var (_, vm) = await OpenCarousel(app, MeasureType.Posturo);
            await app.Main(() => vm.PrintCmd.Execute(null));
            Assert.True(vm.EcranBoutonWifi);
            await app.Main(() => vm.OpenWifiManagerCmd.Execute(null)); // the Wi-Fi settings: the user joins the printer
            await app.Until(() => AndroidHost.WifiConnected == "Printer-1", 10, "printer network joined");
            // Once joined, the second print goes to the printer, and the joined SSID is stored in
            // quoted form.
            await app.Main(() => vm.PrintCmd.Execute(null)); // and prints again
            await app.Until(() => AndroidHost.PrintedJobs.Count == 1, 20, "job spooled");
            Assert.Equal("printer Printer-1", AndroidHost.PrintedJobs[0].Destination);
            Assert.Equal("\"Printer-1\"", app.Read<PlateSettings>(StorageNameConst.PlateSettings).PrintSSID);
        }

        [Fact]
        public async Task Photo_TakenFromTheAnalysis_ShownInTheViewer_Deleted()
        {
            await using var app = await Start();
            var (_, vm) = await OpenCarousel(app, MeasureType.Static);
            var analysis = (AnalyseStaticViewModel)vm.Measures[0];
            await app.Main(() => analysis.OpenCameraCmd.Execute(null)); // first tap: the camera permission is asked
            // app.Printed matches a line in the run's log output.
            await app.Until(() => app.Printed("CAMERA: granted"), 10, "camera granted");
            await app.Main(() => analysis.OpenCameraCmd.Execute(null));
            // The second tap, with permission granted, opens the camera modal.
            var (_, cameraVm) = await app.Shown<ModalPhotoView, ModalPhotoViewModel>();
            await app.Main(() => cameraVm.TakePhotoCmd.Execute(null));
            // Taking the photo returns to the carousel; the photo's path reaches the stored
            // capture list afterwards, hence the wait.
            await app.Shown<MeasureCarouselView, MeasureCarouselViewModel>();
            await app.Until(() => StoredCaptures(app, analysis.Measure)[0].MediaFilename != null, 10, "photo stored");
            var photo = StoredCaptures(app, analysis.Measure)[0].MediaFilename;
            // The photo is kept in the Captures folder under the app data, and the page exposes
            // the same path.
            Assert.Equal(Path.Combine(app.DataDir, "Captures"), Path.GetDirectoryName(photo));
            Assert.Equal(photo, analysis.PhotoFile);

            await app.Main(() => analysis.OpenPhotoCmd.Execute(null));
            var (viewer, viewerVm) = await app.Shown<ModalPhotoViewerView, ModalPhotoViewerViewModel>();
            // More than 10000 drawn pixels on the viewer's ImagePreview shows the photo was
            // painted.
            Assert.True(await app.Main(() => Painted(Find<ImagePreview>(viewer).Single())) > 10000);
            await app.Main(() => viewerVm.CloseCameraCmd.Execute(null));
            await app.Shown<MeasureCarouselView, MeasureCarouselViewModel>();

            await app.Main(() => analysis.DelPhotoCmd.Execute(null));
            // Deleting must remove both the file and the stored name before HasNoPhoto is checked.
            await app.Until(() => !File.Exists(photo) && StoredCaptures(app, analysis.Measure)[0].MediaFilename == null, 10, "photo deleted");
            Assert.True(analysis.HasNoPhoto);
        }

        [Fact]
        public async Task Dynamic_HidingTheOnlyFootShownShowsBoth()
        {
            await using var app = await Start();
            var (page, vm) = await OpenCarousel(app, MeasureType.Dynamic);
            var analysis = (AnalyseDynamicViewModel)vm.Measures[0];
            // The layout holding the first "S : " label bound to this analysis is taken as the
            // left foot's figures; its Opacity shows whether they are visible.
            var leftFigures = await app.Main(() => Find<Label>(page).First(l => l.BindingContext == analysis && l.Text.StartsWith("S : ")).Parent as VisualElement);

            await app.Main(() => analysis.ShowHideRightCmd.Execute(null)); // only the right foot
            Assert.Equal(0, leftFigures.Opacity);
            await app.Main(() => analysis.ShowHideRightCmd.Execute(null)); // the right one hidden too: both shown
            Assert.True(analysis.ShowAllFoot);
            Assert.Equal(1, leftFigures.Opacity);
        }

        [Fact]
        public async Task Video_OfADynamicCapture_Opens()
        {
            await using var app = await Start();
            var (_, vm) = await OpenCarousel(app, MeasureType.Dynamic);
            var analysis = (AnalyseDynamicViewModel)vm.Measures[0];
            // MakeMeasure names a video only on the left capture, which is what LeftFootHasVideo
            // reflects.
            var video = analysis.Measure.Captures[0].MediaFilename;
            Assert.True(analysis.LeftFootHasVideo);
            await app.Main(() => analysis.OpenLeftVideoCmd.Execute(null));
            var (_, player) = await app.Shown<ModalVideoViewerView, ModalVideoViewerViewModel>();
            // The player logs the path it plays, tying the left-video command to that capture's
            // file.
            await app.Until(() => app.Printed("[video] playing " + video), 10, "video playing");
            await app.Main(() => player.CloseCameraCmd.Execute(null));
            // Closing the viewer must stop playback.
            await app.Until(() => app.Printed("[video] stopped"), 10, "video stopped");
        }

        // ------------------------------------------------------------------ helpers

        internal static Task<AppRun> Start(string printSsid = "", string wifi = null, string inRange = null) => AppRun.Start(r =>
        {
            // The first variable lists the networks in range and the second the joined one; a null
            // value removes a variable set by an earlier test.
            Environment.SetEnvironmentVariable("MOSS_WIFI_NETWORKS", inRange);
            Environment.SetEnvironmentVariable("MOSS_WIFI_CONNECTED", wifi);
            // The printer SSID equals the connected network only when no in-range list is given;
            // otherwise the test sets AndroidHost.PrinterSsid itself.
            Environment.SetEnvironmentVariable("MOSS_PRINTER_SSID", wifi != null && inRange == null ? wifi : null);
            // Clears state from earlier tests; the count checks and [0] lookups on PrintedJobs
            // rely on it starting empty.
            AndroidHost.Reset();
            AndroidHost.UserDelay = TimeSpan.FromMilliseconds(20);
            r.StoreUser();
            // The 48×48 plate matches the FootModel(48, 48) grids that MakeMeasure encodes.
            r.Store(StorageNameConst.PlateSettings, new PlateSettings { IpAdresse = "127.0.0.1", PlateType = 19, NbLigne = 48, NbCol = 48, PrintSSID = printSsid });
            // Weight 62 is the figure behind the P.Moy check in the print test.
            r.Store(StorageNameConst.Patients, new List<Patient> { new Patient { Id = Guid.NewGuid(), FirstName = "Ana", LastName = "Lopez", Weight = 62, LastVisit = DateTime.Now } });
        });

        /// <summary>Stores one measure of each type given (newest first, as AddMeasure orders them), then opens the
        /// patient's detail and taps the first measure; waits until the carousel holds them all.</summary>
        static async Task<(MeasureCarouselView, MeasureCarouselViewModel)> OpenCarousel(AppRun app, params MeasureType[] types)
        {
            var patient = await ListedPatient(app);
            var date = DateTime.Now;
            foreach (var type in types)
            {
                var measure = await MakeMeasure(app, type);
                // With Static, Dynamic, Posturo the dates become now minus 1, 2 and 3 minutes, so
                // newest-first order is the order the types were given.
                measure.Date = date = date.AddMinutes(-1);
                await AddMeasure(patient, measure);
            }
            // The detail page is pushed for the CurrentPatient set by ListedPatient.
            await app.Main(() => { DependencyService.Get<NavigationService>().Push<PatientDetailViewModel>(); });
            var (_, detail) = await app.Shown<PatientDetailView, PatientDetailViewModel>();
            // All stored measures must be listed before index 0 is selected, which opens the
            // carousel.
            await app.Until(() => detail.Measures?.Count == types.Length);
            await app.Main(() => detail.SelectedMeasure = detail.Measures[0]);
            var (page, vm) = await app.Shown<MeasureCarouselView, MeasureCarouselViewModel>();
            await app.Until(() => vm.DelPrintEnable && vm.Measures?.Count == types.Length, 20, "carousel loaded");
            return (page, vm);
        }

        /// <summary>The stored patient, once the patients page has listed it; current, as on its detail page where
        /// measures are taken.</summary>
        internal static async Task<Patient> ListedPatient(AppRun app)
        {
            var (_, list) = await app.Shown<Teltenix.Moss.UI.Patients.PatientsView, Teltenix.Moss.UI.Patients.PatientsViewModel>();
            await app.Until(() => list.Patients?.Count == 1, 10, "patients listed");
            // The first stored patient becomes current, the one the detail page shows.
            return App.CurrentContext.CurrentPatient = (await DependencyService.Get<PatientService>().GetPatients())[0];
        }

        /// <summary>PatientService.AddMeasure, as the measure pages store a measure.</summary>
        internal static Task AddMeasure(Patient patient, Measure measure) =>
            (Task)typeof(PatientService).GetMethod("AddMeasure", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(DependencyService.Get<PatientService>(), new object[] { patient.Id, measure });

        /// <summary>A measure as the measure pages make it: frames decoded by FrameService from the plate's 0x0F
        /// messages (the plate stand-in's foot model), and the board snapshot saved by BoardPreviewBase.</summary>
        static async Task<Measure> MakeMeasure(AppRun app, MeasureType type)
        {
            var feet = new FootModel(48, 48);
            // n runs across every capture of the measure, so each encoded message gets its own
            // sequence number.
            int n = 0;
            List<Frame> Recorded(IEnumerable<byte[,]> grids, int rotation)
            {
                // Each grid is encoded as a plate message and decoded back into a Frame with the
                // given rotation.
                var frames = grids.Select(g => FrameService.CreateFrame(FootModel.Encode(g, n++), rotation, false)).ToList();
                // Index 0 holds the ultimate frame computed from all the others, so recorded
                // frames start at 1.
                frames.Insert(0, FrameService.CreateUltimateFrame(frames));
                return frames;
            }
            var captures = new List<Capture>();
            if (type == MeasureType.Static)
                captures.Add(new Capture { Frames = new List<Frame> { FrameService.CreateFrame(FootModel.Encode(feet.Standing(0), 0)) } });
            else if (type == MeasureType.Dynamic)
                foreach (var left in new[] { true, false })
                    captures.Add(new Capture { Frames = Recorded(Enumerable.Range(1, 12).Select(i => feet.Step(i / 13.0, left)), 90) });
            else
                captures.Add(new Capture { Frames = Recorded(Enumerable.Range(0, 25).Select(i => feet.Standing(i * 0.2)), 0) });
            foreach (var capture in captures)
                capture.BoardFilename = await Snapshot(app, type, capture.Frames);
            if (type == MeasureType.Dynamic)
                captures[0].MediaFilename = "Video" + Guid.NewGuid() + ".mp4"; // the left foot filmed, as the dynamic page names it
            return new Measure { Id = Guid.NewGuid(), Type = type, Freq = 40, Duration = 5, Captures = captures };
        }

        /// <summary>The board snapshot: a BoardPreviewBase laid out at 360×360 asked to register its photo.</summary>
        static async Task<string> Snapshot(AppRun app, MeasureType type, List<Frame> frames)
        {
            var board = await app.Main(() =>
            {
                // IsRegisteringPhoto asks the board to save its picture; the layout gives it a
                // 360×360 size, and Filename is set once the file is saved, which the wait polls.
                var b = new BoardPreviewBase { MeasureType = type, Source = new BoardBytesSource { Frames = frames }, IsRegisteringPhoto = true };
                b.Layout(new Rectangle(0, 0, 360, 360));
                return b;
            });
            await app.Until(() => board.Filename != null, 10, "snapshot saved");
            return board.Filename;
        }

        /// <summary>
        /// Storage is read anew on each call, so saves made during the test are seen; index 0 is
        /// the only patient Start stores.
        /// </summary>
        static List<Measure> StoredMeasures(AppRun app) => app.Read<List<Patient>>(StorageNameConst.Patients)[0].Measures;

        /// <summary>
        /// A measure's capture list is stored under Captures/&lt;measure Id&gt;.
        /// </summary>
        static List<Capture> StoredCaptures(AppRun app, Measure m) => app.Read<List<Capture>>(Path.Combine("Captures", m.Id.ToString()));

        /// <summary>Paints the view now and counts the pixels it drew (not transparent, not black) on its surface, which
        /// must have the view's laid-out size.</summary>
        static int Painted(SKCanvasView view)
        {
            // Stays -1 if no paint happens during InvalidateSurface, so any check for a positive
            // count fails.
            int drawn = -1;
            EventHandler<SKPaintSurfaceEventArgs> count = (s, e) =>
            {
                // The surface must match the laid-out size, rounded to whole pixels.
                Assert.Equal(((int)Math.Round(view.Width), (int)Math.Round(view.Height)), (e.Info.Width, e.Info.Height));
                using (var image = e.Surface.Snapshot())
                using (var bitmap = SKBitmap.FromImage(image))
                    drawn = bitmap.Pixels.Count(p => p.Alpha > 0 && (p.Red | p.Green | p.Blue) > 0);
            };
            view.PaintSurface += count;
            view.InvalidateSurface();
            // The handler is removed at once so later paints cannot change the result.
            view.PaintSurface -= count;
            return drawn;
        }

        /// <summary>
        /// Depth-first over LogicalChildren: each child comes before its own descendants, the root
        /// itself is never returned, and a match does not stop the search below it.
        /// </summary>
        static IEnumerable<T> Find<T>(Element root) where T : Element =>
            ((IElementController)root).LogicalChildren.SelectMany(c => (c is T t ? new[] { t } : Enumerable.Empty<T>()).Concat(Find<T>(c)));
    }
}
