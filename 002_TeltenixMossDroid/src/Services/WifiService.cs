/*
 * Opens the system Wi-Fi settings screen and returns a task that completes when MainActivity
 * reports an activity result. Init must store a MainActivity as the Context. The listener
 * subscribes to ActivityResult before the screen starts and removes itself on the first result.
 */
using Android.App;
using Android.Content;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.WifiService))]
namespace Teltenix.Moss.Droid.Services
{
    public class WifiService : IWifiService
    {
        static Context _context;


        public static void Init(Context context)
        {
            _context = context;

        }
        

        public Task<bool> Open()
        {
			var activity = (MainActivity)_context;
			var listener = new ActivityResultListener(activity );
            activity.StartActivityForResult(new Intent(global::Android.Provider.Settings.ActionWifiSettings), 0);
            return listener.Task;
        }

        private class ActivityResultListener
        {
            TaskCompletionSource<bool> Complete = new TaskCompletionSource<bool>();
            public Task<bool> Task { get { return this.Complete.Task; } }

            public ActivityResultListener(MainActivity activity )
            {

                activity.ActivityResult += OnActivityResult;
            }

			void OnActivityResult(int requestCode, Result resultCode, Intent data)
			{
				((MainActivity)_context).ActivityResult -= OnActivityResult;
				// The task is true only for Result.Ok. The request code is not checked, so any
				// activity result completes it.
				if (resultCode != Result.Ok)
				{
					this.Complete.TrySetResult(false);
				}
				else
				{
					this.Complete.TrySetResult(true);
				}
			}
		}

    }
}
