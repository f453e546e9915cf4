/*
 * Runs the whole app from a stored user and plate settings and opens the parameters page from the
 * patients list. It checks that the page shows the user name, that the reset and interpolation
 * commands take effect with their info alerts, and that logout returns to the login page.
 */
using System.Linq;
using System.Threading.Tasks;
using Teltenix.Moss.Models;
using Teltenix.Moss.UI.Login;
using Teltenix.Moss.UI.Parameters;
using Teltenix.Moss.UI.Patients;
using Xamarin.Forms;
using Xunit;

namespace Teltenix.Moss.Tests
{
    public class ParametersJobTests
    {
        /// <summary>
        /// Depth-first search of the logical tree that is true as soon as any Label's text equals
        /// the given text exactly.
        /// </summary>
        static bool Shows(Element root, string text) =>
            root is Label l && l.Text == text || ((IElementController)root).LogicalChildren.Any(c => Shows(c, text));

        [Fact]
        public async Task Parameters_UserName_NetworkResets_Interpolation_Logout()
        {
            await using var app = await AppRun.Start(r =>
            {
                r.StoreUser("doc");
                r.Store(StorageNameConst.PlateSettings, new PlateSettings { IpAdresse = "127.0.0.1", PlateWifiSSID = "Moss_SVR_1", PrintSSID = "Printer", SynchroSSID = "Office" });
            });
            var (_, patients) = await app.Shown<PatientsView, PatientsViewModel>();
            await app.Until(() => patients.IsLoaded, what: "list loaded");
            await app.Main(() => patients.GoToParametersCmd.Execute(null));
            var (page, vm) = await app.Shown<ParametersView, ParametersViewModel>();
            Assert.True(await app.Main(() => Shows(page, "doc")));

            // All four commands run in one main-thread call. Afterwards the three SSIDs must be
            // empty, the interpolation pass count must be 1, and exactly two "infos" alerts must
            // have been printed.
            await app.Main(() => { vm.initplateCmd.Execute(null); vm.initprintCmd.Execute(null); vm.initsyncCmd.Execute(null); vm.interp1Cmd.Execute(null); });
            var settings = App.CurrentContext.CurrentPlateSettings;
            Assert.Equal(("", "", ""), (settings.PlateWifiSSID, settings.PrintSSID, settings.SynchroSSID));
            Assert.Equal(1, App.CurrentContext.CurrentSoftSettings.NbPassInterpollationsTreel);
            Assert.Equal(2, Android.App.AndroidHost.Output.Count(l => l.StartsWith("[alert] " + Traduction.Traduire("infos") + ": ")));

            await app.Main(() => vm.LogoutCmd.Execute(null));
            await app.Shown<LoginView, LoginViewModel>();
            // Logout clears the user in memory and also the stored AutoLogin flag.
            Assert.Null(App.CurrentContext.CurrentUser);
            Assert.False(app.Read<User>(StorageNameConst.User).AutoLogin);
        }
    }
}
