using Android.App;
using Teltenix.Moss.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.GeneralService))]
namespace Teltenix.Moss.Droid.Services
{
    public class GeneralService : IGeneralService
    {
        /// <summary>
        /// Finishes the activity that Forms runs in, which ends the app.
        /// </summary>
        public void CloseApp()
        {
            ((Activity)Xamarin.Forms.Forms.Context).Finish();
        }
    }
}
