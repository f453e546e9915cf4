/*
 * Runs the startup choices when the splash page appears. It resets the soft settings in the shared
 * App.CurrentContext and restores the saved plate settings, or falls back to new ones. It then
 * picks the root page by whether a user was saved.
 */
using Teltenix.Moss.Services;
using Teltenix.Moss.UI.Login;
using Teltenix.Moss.UI.Patients;
using Teltenix.Moss.Models;
using Xamarin.Forms;

namespace Teltenix.Moss.UI.SplashScreen
{
    public class SplashScreenViewModel : Models.ViewModelExtended
    {
        public override void OnAppearing()
        {
            base.OnAppearing();
            LoadAsync();
        }
        async void LoadAsync()
        {
            App.CurrentContext.CurrentSoftSettings = new SoftSettings();
            // A null result means no plate settings were stored. A default instance is used
            // instead, so the context holds plate settings on both branches.
            PlateSettings ps = await DependencyService.Get<StorageService>().LoadObject<PlateSettings>(StorageNameConst.PlateSettings, null);
            if (ps != null)
            {
                App.CurrentContext.CurrentPlateSettings = ps;
            }
            else
            {
                App.CurrentContext.CurrentPlateSettings = new PlateSettings();
            }
            User user = await DependencyService.Get<StorageService>().LoadObject<User>(StorageNameConst.User, null);

            if (user == null)
            {
                await DependencyService.Get<NavigationService>().Push<LoginViewModel>(NavigationOptions.NavigationRoot);
            }
            else
            {
                App.CurrentContext.CurrentUser = user;
                await DependencyService.Get<NavigationService>().Push<PatientsViewModel>(NavigationOptions.NavigationRoot);
            }
        }
    }
}
