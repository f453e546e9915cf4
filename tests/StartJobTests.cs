using System.IO;
using System.Threading.Tasks;
using Android.App;
using Teltenix.Moss.UI.Patients;
using Teltenix.Moss.UI.Register;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Teltenix.Moss.Tests
{
    public class StartJobTests
    {
        [Fact]
        public async Task Start_PatientsPageIsRootAndFirstRunOpensRegister()
        {
            await using var app = await AppRun.Start();
            await app.Shown<RegisterView, RegisterViewModel>();
            Assert.True(app.Printed("[screen] root: PatientsView"));
            Assert.True(app.Printed("WRITE_EXTERNAL_STORAGE: granted"));
        }

        [Fact]
        public async Task Start_StorageRefusedClosesTheApp()
        {
            await using var app = await AppRun.Start(r => AndroidHost.DeniedPermissions.Add(AndroidHost.FullPermissionName("WRITE_EXTERNAL_STORAGE")));
            await Task.WhenAny(AndroidHost.Finished, Task.Delay(10000));
            Assert.True(AndroidHost.Finished.IsCompleted);
            Assert.False(File.Exists(Path.Combine(app.DataDir, "User")));
        }
    }
}
