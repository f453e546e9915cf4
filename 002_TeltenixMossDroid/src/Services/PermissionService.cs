/*
 * Checks Android runtime permissions for camera, storage and microphone using the Context that
 * Init must store first. Missing ones are requested with request codes 2, 3 and 4. The camera and
 * microphone checks return at once, so a call that triggers a request returns false even if the
 * user then grants it. The storage check waits: the answer must come in through
 * PermissionStorageOk, which stores it in a static field and signals the shared event.
 */
using System;
using Teltenix.Moss.Services;
using Android.Content;
using Android.Support.V4.Content;
using Android.Content.PM;
using Android.App;
using Android.Support.V4.App;
using System.Threading.Tasks;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.PermissionService))]
namespace Teltenix.Moss.Droid.Services
{
	public class PermissionService : IPermissionService
	{
		static Context _context;
		static AutoResetEvent autoEvent;
		static bool storagePermissionGranted;


		public static void Init(Context context)
		{
			_context = context;
		}


		public bool Camerapermission()
		{
			bool permissionGranted = false;

			if (ContextCompat.CheckSelfPermission(_context, global::Android.Manifest.Permission.Camera) ==
				Permission.Granted)
			{

				permissionGranted = true;

			}
			else
			{

				// The stored Context must be an Activity, or this cast throws.
				ActivityCompat.RequestPermissions(((Activity)_context), new String[] { global::Android.Manifest.Permission.Camera },
				2);


			}
			return permissionGranted;

		}


		/// <summary>
		/// Waits, off the calling thread, up to 20 s for PermissionStorageOk to report the answer,
		/// which comes on the main thread. A timeout or a denial returns false.
		/// </summary>
		public async Task<bool> StockagePermission()
		{
			bool permissionGranted = false;

			//verifier si y a la permission
			if (ContextCompat.CheckSelfPermission(_context, global::Android.Manifest.Permission.WriteExternalStorage) ==
				Permission.Granted)
			{

				permissionGranted = true;

			}
			else
			{

				ActivityCompat.RequestPermissions(((Activity)_context), new String[] { global::Android.Manifest.Permission.WriteExternalStorage },
				3);


				// Both the flag and a new event are set up before the wait, so the result of an
				// earlier request cannot count for this one.
				storagePermissionGranted = false;
				autoEvent = new AutoResetEvent(false);
				if (await Task.Run(() => autoEvent.WaitOne(20000)))
				{
				  if (storagePermissionGranted)
						  permissionGranted = true;
				}

			}
			return permissionGranted;

		}

		public bool MicrophonePermission()
		{
			bool permissionGranted = false;

			if (ContextCompat.CheckSelfPermission(_context, global::Android.Manifest.Permission.RecordAudio) ==
				Permission.Granted)
			{

				permissionGranted = true;

			}
			else
			{

				ActivityCompat.RequestPermissions(((Activity)_context), new String[] { global::Android.Manifest.Permission.RecordAudio },
				4);


			}

			return permissionGranted;

		}




		public static void PermissionStorageOk(bool etatpermission)
		{
			// Before any storage request there is no event, and the answer is dropped.
			if (autoEvent != null)
			{
				storagePermissionGranted = etatpermission;
				autoEvent.Set();
			}

		}


	}
}
