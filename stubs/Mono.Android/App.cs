// Stand-in for Android.App (Mono.Android, not served): Activity, Application and Result, as the head calls them.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    /// <summary>The application context (Application.Context).</summary>
    public class Application : Context
    {
        static Application _context;

        public static Context Context => _context ??= new Application();
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidHost.StartSystemActivity(this, intent, requestCode);
        }

        /// <summary>Ends the activity: with the only activity gone, the app's main loop stops.</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidHost.OnFinish(this);
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
