/*
 * End-to-end tests of app startup and login, run through the AppRun harness. They cover first run
 * opening registration over the patients root, a refused storage permission closing the app,
 * registration and login storing the user, and auto-login skipping the login page. They also cover
 * quitting with or without a plate, the storage permission request, and the version read from the
 * manifest. Alerts, screen changes and the app's end are read from AndroidHost's printed lines and
 * state. Type and Tap act on controls found in the page tree, as a user would.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.Login;
using Teltenix.Moss.UI.Patients;
using Teltenix.Moss.UI.Register;
using CheckBox = Teltenix.Moss.Controls.CheckBox;
using Xamarin.Forms;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Teltenix.Moss.Tests
{
    public class StartJobTests
    {
        /// <summary>Polls a condition off the main thread (which has stopped once the app closed).</summary>
        internal static async Task<bool> Eventually(System.Func<bool> condition, int seconds = 10)
        {
            // Checks the condition every 50 ms. It returns false at the deadline instead of
            // throwing, so the caller's assert can carry its own message.
            for (var end = System.DateTime.UtcNow.AddSeconds(seconds); !condition(); await Task.Delay(50))
                if (System.DateTime.UtcNow > end)
                    return false;
            return true;
        }

        /// <summary>What the user types in the entry whose placeholder is the text of that key.</summary>
        static void Type(Page page, string placeholderKey, string text) =>
            PatientJobTests.Find<Entry>(page, e => e.Placeholder == Traduction.Traduire(placeholderKey)).Text = text;

        static void Tap<T>(Page page) where T : View
        {
            // The first T in the tree, since the match accepts everything. Buttons are clicked
            // through their controller, and other views fire every tap recognizer they have.
            var view = PatientJobTests.Find<T>(page, v => true);
            if (view is Button button)
                ((IButtonController)button).SendClicked();
            else
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(view);
        }

        [Fact]
        public async Task Start_PatientsPageIsRootAndFirstRunOpensRegister()
        {
            await using var app = await AppRun.Start();
            await app.Shown<RegisterView, RegisterViewModel>();
            // With no stored user the register page opens, while the root below it is still the
            // patients page.
            Assert.True(app.Printed("[screen] root: PatientsView"));
            Assert.True(app.Printed("WRITE_EXTERNAL_STORAGE: granted"));
        }

        [Fact]
        public async Task Start_StorageRefusedClosesTheApp()
        {
            // The denial is registered in the setup callback, before the app asks for the
            // permission.
            await using var app = await AppRun.Start(r => AndroidHost.DeniedPermissions.Add(AndroidHost.FullPermissionName("WRITE_EXTERNAL_STORAGE")));
            await Task.WhenAny(AndroidHost.Finished, Task.Delay(10000));
            Assert.True(AndroidHost.Finished.IsCompleted);
            // The app must close before writing any user file.
            Assert.False(File.Exists(Path.Combine(app.DataDir, "User")));
        }

        [Fact]
        public async Task Register_StoresTheUserLogsInAndClosesTheModal()
        {
            await using var app = await AppRun.Start();
            var (page, _) = await app.Shown<RegisterView, RegisterViewModel>();

            await app.Main(() => { Type(page, "id", "doc"); Type(page, "pswrd", "pw"); Tap<CheckBox>(page); Tap<Button>(page); });

            await app.Shown<PatientsView, PatientsViewModel>();
            var user = app.Read<User>(StorageNameConst.User);
            Assert.Equal(("doc", "pw", true), (user.UserName, user.Password, user.AutoLogin));
            Assert.True(App.CurrentContext.CurrentUser.Logged);
            // Registration was a modal over the patients page, and closing it must return there.
            Assert.True(app.Printed("[screen] pop modal: PatientsView (closed RegisterView)"));
        }

        [Fact]
        public async Task Login_WrongPasswordAlertsAndTheRightOneLogsIn()
        {
            await using var app = await AppRun.Start(r => r.StoreUser(autoLogin: false));
            var (page, _) = await app.Shown<LoginView, LoginViewModel>();

            await app.Main(() => { Type(page, "id", "doc"); Type(page, "pswrd", "bad"); Tap<Button>(page); });
            // A wrong password alerts and must leave both the page and the current user unchanged.
            await app.Until(() => app.Printed("[alert] " + Traduction.Traduire("idtitle") + ": " + Traduction.Traduire("idpswdwrong")), what: "wrong password alert");
            Assert.IsType<LoginView>(Platform.CurrentPage);
            Assert.Null(App.CurrentContext.CurrentUser);

            // The id entry still holds "doc", so only the password is retyped.
            await app.Main(() => { Type(page, "pswrd", "pw"); Tap<CheckBox>(page); Tap<Button>(page); });
            await app.Shown<PatientsView, PatientsViewModel>();
            Assert.True(App.CurrentContext.CurrentUser.Logged);
            Assert.True(app.Read<User>(StorageNameConst.User).AutoLogin);
        }

        [Fact]
        public async Task Login_ACurrentUserNotLoggedInGetsLoginView_WithoutAStoredUserTheLoginAlerts()
        {
            // A user in memory who is not logged in, with auto-login off, must still get the login
            // page.
            await using var app = await AppRun.Start(r => { r.StoreUser(autoLogin: false); App.CurrentContext.CurrentUser = new User { UserName = "doc", Password = "pw" }; });
            var (page, _) = await app.Shown<LoginView, LoginViewModel>();
            // Removing the file after the page shows makes the right credentials fail, so the
            // check is against the stored user.
            File.Delete(Path.Combine(app.DataDir, StorageNameConst.User)); // the stored user is gone

            await app.Main(() => { Type(page, "id", "doc"); Type(page, "pswrd", "pw"); Tap<Button>(page); });
            await app.Until(() => app.Printed("[alert] " + Traduction.Traduire("idtitle") + ": " + Traduction.Traduire("idpswdwrong")), what: "wrong password alert");
            Assert.IsType<LoginView>(Platform.CurrentPage);
        }

        [Fact]
        public async Task NoUser_TheListStateIsSetOnTheMainThread()
        {
            // A patient stored but no user, as when the user file is lost: the list loads while registration opens.
            await using var app = await AppRun.Start(r => r.Store(StorageNameConst.Patients, new System.Collections.Generic.List<Patient> { new Patient { FirstName = "Ann" } }));
            await app.Shown<RegisterView, RegisterViewModel>();
            var threads = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            var vm = await app.Main(() =>
            {
                var list = new PatientsViewModel(); // the patients page appearing again before a user exists
                list.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(list.IsLoaded) || e.PropertyName == nameof(list.Patients)) threads.Enqueue(AndroidHost.IsMainThread); };
                list.OnAppearing();
                return list;
            });
            await app.Until(() => vm.IsLoaded, what: "list loaded");
            Assert.NotEmpty(threads);
            // Each IsLoaded or Patients change must have been raised on the main thread.
            Assert.All(threads, Assert.True);
        }

        [Fact]
        public async Task Login_AutoLoginSkipsLoginView()
        {
            await using var app = await AppRun.Start(r => r.StoreUser());
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            // No patients were stored, so the loaded list must be empty.
            await app.Until(() => vm.IsLoaded && vm.HasNoPatient, what: "list loaded");
            Assert.True(App.CurrentContext.CurrentUser.Logged);
            // The login page must never appear, not even briefly.
            Assert.False(app.Printed("LoginView"));
        }

        [Fact]
        public async Task Quit_RefusedKeepsTheAppOpen_AcceptedPutsThePlateToSleepAndCloses()
        {
            var plate = new PlateStandIn.PlateServer();
            plate.Start(5001);
            try
            {
                await using var app = await AppRun.Start(r => r.StoreUser());
                var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
                await app.Until(() => vm.IsLoaded, what: "list loaded");

                AndroidHost.AnswerNextAlert(false);
                await app.Main(() => vm.QuitAppCmd.Execute(null));
                await app.Until(() => app.Printed("[alert] answer: " + Traduction.Traduire("no")), what: "quit refused");
                // One round trip through the main thread before checking that nothing closed.
                await app.Main(() => { });
                Assert.False(AndroidHost.Finished.IsCompleted);
                Assert.False(plate.IsAsleep);

                await app.Main(() => vm.QuitAppCmd.Execute(null));
                await Task.WhenAny(AndroidHost.Finished, Task.Delay(10000));
                Assert.True(AndroidHost.Finished.IsCompleted);
                Assert.True(await Eventually(() => plate.IsAsleep), string.Join("\n", plate.LogLines));
                // With a plate present, the remove-battery notice must not appear.
                Assert.False(app.Printed(Traduction.Traduire("enlevebat")));
            }
            finally { plate.Stop(); }
        }

        [Fact]
        public async Task Quit_ByBackAtTheRoot_WithoutPlateShowsTheRemoveBatteryNoticeThenCloses()
        {
            await using var app = await AppRun.Start(r => r.StoreUser());
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.IsLoaded, what: "list loaded");

            await app.Main(() => Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed());
            await Task.WhenAny(AndroidHost.Finished, Task.Delay(15000));
            Assert.True(AndroidHost.Finished.IsCompleted);
            var lines = AndroidHost.Output.ToList();
            var notice = lines.FindIndex(l => l.StartsWith("[alert] ") && l.Contains(Traduction.Traduire("enlevebat")));
            // The notice must come before "[app] finish". If finish is missing, IndexOf gives -1
            // and the check fails.
            Assert.True(notice >= 0 && notice < lines.IndexOf("[app] finish"));
        }

        [Fact]
        public async Task Permission_StorageAskedFromTheMainThread_GetsTheAnswer()
        {
            await using var app = await AppRun.Start(r => r.StoreUser());
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.IsLoaded, what: "list loaded");
            // Emptying the granted set under a lock on it forces the request to ask again.
            lock (AndroidHost.GrantedPermissions) AndroidHost.GrantedPermissions.Clear(); // revoked in the settings

            // Main yields the permission task itself. Each wait is capped at 5 seconds, so a
            // request that never completes fails instead of hanging.
            var asked = await app.Main(() => DependencyService.Get<IPermissionService>().StockagePermission()).WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.True(await asked.WaitAsync(System.TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task Version_IsTheManifestVersion()
        {
            await using var app = await AppRun.Start(r => r.StoreUser());
            var (_, vm) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => vm.IsLoaded, what: "list loaded");
            var manifest = XDocument.Load(AndroidHost.ManifestPath).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";

            var version = await app.Main(() => DependencyService.Get<IAppVersion>());

            // Name and code are read from the manifest's attributes in the android namespace and
            // compared as text and as a number.
            Assert.Equal((string)manifest.Attribute(android + "versionName"), version.GetVersion());
            Assert.Equal((int)manifest.Attribute(android + "versionCode"), version.GetBuild());
        }
    }
}
