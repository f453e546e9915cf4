/*
 * End-to-end tests of the patient pages: the list order, creating a patient, editing in the detail
 * page, deleting a measure, and deleting a patient with its files. Each test starts the app
 * through AppRun with a stored user and patients, then waits for pages with Shown and Until. It
 * drives view models or controls on the main thread through app.Main. Results are checked both on
 * screen and in the patients file read back from storage. The helpers read that file so that a
 * half-written state is retried, not failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using SkiaSharp;
using Teltenix.Moss.Controls;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.Login;
using Teltenix.Moss.UI.PatientDetail;
using Teltenix.Moss.UI.Patients;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Teltenix.Moss.Tests
{
    public class PatientJobTests
    {
        /// <summary>
        /// Each given date becomes a Static measure, and every patient and measure gets a fresh
        /// Guid, so Ids never collide between calls.
        /// </summary>
        static Patient NewPatient(string first, string last, DateTime lastVisit, params DateTime[] measures) => new Patient
        {
            Id = Guid.NewGuid(), FirstName = first, LastName = last, LastVisit = lastVisit,
            Measures = measures.Select(d => new Measure { Id = Guid.NewGuid(), Type = MeasureType.Static, Date = d }).ToList(),
        };

        /// <summary>The stored patients; null while the program is rewriting the file.</summary>
        static List<Patient> TryStored(AppRun app)
        {
            // A parse failure is taken as a file caught mid-write and returned as null for the
            // caller to retry.
            try { return app.Read<List<Patient>>(StorageNameConst.Patients); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        static async Task<List<Patient>> Stored(AppRun app)
        {
            List<Patient> patients = null;
            // Until keeps re-reading until a parse succeeds, so asserts never see a partial file.
            await app.Until(() => (patients = TryStored(app)) != null, what: "patients readable");
            return patients;
        }

        /// <summary>
        /// The rows are the children of the Repeater named "lstPatients", in display order.
        /// </summary>
        static List<View> Rows(Page page) => page.FindByName<Repeater>("lstPatients").Children.ToList();

        /// <summary>
        /// A row is a Grid whose first Label holds the patient's name.
        /// </summary>
        static string RowName(View row) => ((Grid)row).Children.OfType<Label>().First().Text;

        /// <summary>The user's tap on a row of the patients list.</summary>
        static void Tap(View row)
        {
            // Only the first gesture recognizer is used. Its command is run with its own
            // parameter, which is what a tap triggers.
            var tap = (TapGestureRecognizer)row.GestureRecognizers[0];
            tap.Command.Execute(tap.CommandParameter);
        }

        internal static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
            root is T t && match(t) ? t : ((IElementController)root).LogicalChildren.Select(c => Find(c, match)).FirstOrDefault(e => e != null);

        /// <summary>The back button, pressed again until the page leaves (NavigationService drops it during a transition).</summary>
        static Task Back(AppRun app, Page from) => app.Until(() =>
        {
            // Back is pressed only while the page is still current, and Until re-evaluates the
            // lambda, so presses repeat until the page has left.
            if (Platform.CurrentPage == from)
                Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed();
            return Platform.CurrentPage != from;
        }, what: "back from " + from.GetType().Name);

        [Fact]
        public async Task Create_DuplicateAlerts_EmptyFirstNameDisables_ListNewestFirst_TapOpensDetail()
        {
            // Bob's last visit (2023) is newer than Ann's (2020), but Ann's 2024 measure makes her
            // newest, so the list reads "Ann Lee", "Bob Kay".
            var bob = NewPatient("Bob", "Kay", new DateTime(2023, 1, 1));
            var ann = NewPatient("Ann", "Lee", new DateTime(2020, 1, 1), new DateTime(2024, 5, 1));
            await using var app = await AppRun.Start(r => { r.StoreUser(); r.Store(StorageNameConst.Patients, new List<Patient> { bob, ann }); });
            var (page, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.HasPatient, what: "list loaded");
            Assert.Equal(new[] { "Ann Lee", "Bob Kay" }, await app.Main(() => Rows(page).Select(RowName).ToArray()));

            await app.Main(() => { vm.NewPatientLastName = "Lee"; vm.NewPatientFirstName = ""; });
            // An empty first name alone must disable creation, even with a last name set.
            Assert.False(vm.NewPatientCreateCmd.CanExecute(null));

            await app.Main(() => { vm.NewPatientFirstName = "Ann"; vm.NewPatientCreateCmd.Execute(null); });
            // "Ann Lee" already exists, so creating her again must alert. The stored count stays
            // at 2.
            await app.Until(() => app.Printed("[alert] " + Traduction.Traduire("erreur") + ": " + Traduction.Traduire("patientexist") + "Ann Lee'"), what: "duplicate alert");
            Assert.Equal(2, (await Stored(app)).Count);

            await app.Main(() =>
            {
                vm.NewPatientFirstName = "Cid"; vm.NewPatientLastName = "Roy"; vm.NewPatientWeight = "70";
                vm.NewPatientSize = "180"; vm.NewPatientShoeSize = "42"; vm.NewPatientBirthDate = new DateTime(1990, 5, 6);
                vm.NewPatientCreateCmd.Execute(null);
            });
            var (detail, dvm) = await app.Shown<PatientDetailView, PatientDetailViewModel>();
            Assert.Equal("Cid Roy", dvm.Patient.FullName);
            var cid = (await Stored(app)).Single(p => p.FirstName == "Cid");
            Assert.Equal((70, 180, 42f, new DateTime(1990, 5, 6)), (cid.Weight, cid.Size, cid.ShoeSize, cid.Birthday));

            await Back(app, detail);
            // On return the list must reload and put the new patient ahead of the two stored ones.
            await app.Until(() => Platform.CurrentPage == page && Rows(page).Select(RowName).SequenceEqual(new[] { "Cid Roy", "Ann Lee", "Bob Kay" }), what: "list reloaded newest first");

            // Row 2 is "Bob Kay" in the order just checked, so the opened detail must carry Bob's
            // Id.
            await app.Main(() => Tap(Rows(page)[2]));
            (_, dvm) = await app.Shown<PatientDetailView, PatientDetailViewModel>();
            Assert.Equal(bob.Id, dvm.Patient.Id);
        }

        [Fact]
        public async Task Detail_EditsAreSaved_ABadNumberClearsTheFieldAndSavesNothing()
        {
            var ann = NewPatient("Ann", "Lee", new DateTime(2020, 1, 1));
            await using var app = await AppRun.Start(r => { r.StoreUser(); r.Store(StorageNameConst.Patients, new List<Patient> { ann }); });
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.HasPatient, what: "list loaded");
            await app.Main(() => vm.GoToPatientCmd.Execute(vm.Patients[0]));
            var (page, dvm) = await app.Shown<PatientDetailView, PatientDetailViewModel>();
            // Null while the patients file is being rewritten.
            Patient Ann() => TryStored(app)?[0];

            await app.Main(() =>
            {
                dvm.NewPatientWeight = "72"; dvm.NewPatientSize = "180"; dvm.NewPatientShoeSize = "43";
                dvm.NewPatientBirthDate = new DateTime(1990, 5, 6);
            });
            // No save command is run: the property edits alone must reach storage.
            await app.Until(() => Ann() is Patient p && p.Weight == 72 && p.Size == 180 && p.ShoeSize == 43 && p.Birthday == new DateTime(1990, 5, 6), what: "edits stored");

            // As the user types it: through the weight entry on the page.
            var weight = await app.Main(() => Find<Entry>(page, e => e.Placeholder == Traduction.Traduire("weight")));
            // The bad number is typed through the Entry, so the binding path between page and view
            // model is exercised as well.
            await app.Main(() => weight.Text = "7x");
            Assert.Equal("", dvm.NewPatientWeight);
            // Both the view model value and the visible text must be cleared.
            Assert.Equal("", weight.Text);
            await app.Main(() => dvm.NewPatientShoeSize = "44");
            // The next valid edit triggers a save, so the weight check after it shows the cleared
            // field did not overwrite the stored 72.
            await app.Until(() => Ann()?.ShoeSize == 44, what: "next edit stored");
            Assert.Equal(72, (await Stored(app))[0].Weight);
        }

        [Fact]
        public async Task DeleteMeasure_FromTheDetail_TheListIsUpdatedOnTheMainThread()
        {
            // Two measures, so one must be left after the deletion.
            var ann = NewPatient("Ann", "Lee", new DateTime(2020, 1, 1), new DateTime(2024, 6, 1), new DateTime(2024, 5, 1));
            await using var app = await AppRun.Start(r => { r.StoreUser(); r.Store(StorageNameConst.Patients, new List<Patient> { ann }); });
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.HasPatient, what: "list loaded");
            await app.Main(() => vm.GoToPatientCmd.Execute(vm.Patients[0]));
            var (page, dvm) = await app.Shown<PatientDetailView, PatientDetailViewModel>();
            await app.Until(() => dvm.HasAlreadyMeasure, what: "measures listed");
            var threads = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            // Records, for each change notification of the three list-state properties, whether it
            // ran on the main thread.
            dvm.PropertyChanged += (s, e) => { if (e.PropertyName is nameof(dvm.Measures) or nameof(dvm.HasAlreadyMeasure) or nameof(dvm.HasNoMeasure)) threads.Enqueue(AndroidHost.IsMainThread); };

            await app.Main(() => dvm.DeleteMeasureCmd.Execute(dvm.Measures[0]));
            // What the page shows: the frame bound to HasAlreadyMeasure, listing the measure left.
            var list = page.FindByName<Repeater>("lstMeasures");
            // All three must hold: one measure in the view model, the frame visible, and one row
            // drawn.
            await app.Until(() => dvm.Measures?.Count == 1 && ((View)list.Parent.Parent).IsVisible && list.Children.Count == 1, what: "measure deleted, the one left listed");
            // The measure left in storage must be Ann's second one.
            Assert.Equal(ann.Measures[1].Id, (await Stored(app))[0].Measures.Single().Id);
            // NotEmpty makes sure the All check below is not passing on an empty queue.
            Assert.NotEmpty(threads);
            Assert.All(threads, Assert.True);
        }

        [Fact]
        public async Task Delete_AfterConfirmation_RemovesThePatientItsMeasuresAndTheirFiles()
        {
            var bob = NewPatient("Bob", "Kay", new DateTime(2023, 1, 1));
            var ann = NewPatient("Ann", "Lee", new DateTime(2020, 1, 1), new DateTime(2024, 5, 1));
            // Without auto-login the app waits at the login page while the test creates the
            // measure's files through the app's own services.
            await using var app = await AppRun.Start(r => r.StoreUser(autoLogin: false));
            var (_, login) = await app.Shown<LoginView, LoginViewModel>();

            // The measure as the static measure page leaves it: board snapshot and photo in "Captures", then the
            // program's own saves (patients list, white picture, the measure's captures file).
            var captures = await DependencyService.Get<IFileService>().GetIllustrationsFolderPath();
            var measure = ann.Measures[0];
            var capture = new Capture { Frames = new List<Models.Frame>(), BoardFilename = "Board1.jpg", MediaFilename = Path.Combine(captures, "Photo1.jpg") };
            // Each file is a real 8 × 8 JPEG encoded at quality 90.
            foreach (var file in new[] { capture.BoardFilename, capture.MediaFilename })
                using (var bitmap = new SKBitmap(8, 8))
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90))
                    File.WriteAllBytes(Path.Combine(captures, file), data.ToArray());
            await DependencyService.Get<PatientService>().SavePatients(new List<Patient> { bob, ann });
            measure.Captures = new List<Capture> { capture };
            await ImageBlackToWhiteHelper.ComputeWhitePictureAndSaveMeasure(ann.Id, measure);
            // Four files belong to the measure: one named by its Id, the board snapshot, the photo
            // and the white picture.
            var files = new[] { measure.Id.ToString(), "Board1.jpg", "Photo1.jpg", Path.GetFileName(measure.WhitePictureOne) }.Select(f => Path.Combine(captures, f)).ToList();
            // Checking they exist first is what gives meaning to their absence at the end.
            Assert.All(files, f => Assert.True(File.Exists(f), f));

            await app.Main(() => { login.UserName = "doc"; login.Password = "pw"; login.LoginCmd.Execute(null); });
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.Patients?.Count == 2, what: "list loaded");
            await app.Main(() => vm.GoToPatientCmd.Execute(vm.Patients.Single(p => p.Id == ann.Id)));
            var (page, dvm) = await app.Shown<PatientDetailView, PatientDetailViewModel>();

            // The next confirmation will be answered no.
            AndroidHost.AnswerNextAlert(false);
            await app.Main(() => dvm.DeleteCmd.Execute(null));
            await app.Until(() => app.Printed("[alert] answer: " + Traduction.Traduire("no")), what: "delete refused");
            // One round trip through the main thread before counting the stored patients.
            await app.Main(() => { });
            Assert.Equal(2, (await Stored(app)).Count);

            // No refusal is queued this time, and the test expects the deletion to go through.
            await app.Main(() => dvm.DeleteCmd.Execute(null));
            // A 20-second limit is used here.
            await app.Until(() => Platform.CurrentPage is PatientsView && vm.Patients?.Count == 1, 20, "patient deleted");
            Assert.Equal(bob.Id, (await Stored(app)).Single().Id);
            // Deleting the patient must also remove every file of its measure.
            Assert.All(files, f => Assert.False(File.Exists(f), f));
        }
    }
}
