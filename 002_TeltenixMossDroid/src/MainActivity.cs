using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Teltenix.Moss.Droid.Services;
using Xamarin.Forms.Platform.Android;

namespace Teltenix.Moss.Droid
{
    /// <summary>
    /// Starts the Forms app. Services that need the activity get it in OnCreate, before the app is
    /// loaded; activity and permission results are handed on to them.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        public delegate void ActivityResultEventHandler(int requestCode, Result resultCode, Intent data);

        /// <summary>
        /// Raised for every activity result; WifiService listens to it for the Wi-Fi settings screen.
        /// </summary>
        public event ActivityResultEventHandler ActivityResult;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            // Qualified: Context has PrintService and WifiService constants of the same names.
            Services.PermissionService.Init(this);
            Services.PrintService.Init(this);
            Services.WifiService.Init(this);

            // Pages size themselves in device-independent units: pixels divided by the density.
            var metrics = Resources.DisplayMetrics;
            App.DisplayScaleFactor = metrics.Density;
            App.DisplayScreenWidth = metrics.WidthPixels / metrics.Density;
            App.DisplayScreenHeight = metrics.HeightPixels / metrics.Density;

            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityResult?.Invoke(requestCode, resultCode, data);
        }

        /// <summary>
        /// Request code 3 is the storage request of PermissionService, which waits for this answer.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == 3)
                PermissionService.PermissionStorageOk(grantResults.Length > 0 && grantResults[0] == Permission.Granted);
        }
    }
}
