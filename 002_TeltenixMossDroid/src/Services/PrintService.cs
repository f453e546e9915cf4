using Teltenix.Moss.Services;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;
using Android.Print;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.PrintService))]
namespace Teltenix.Moss.Droid.Services
{
    public class PrintService : IPrintService
    {
        static Context _context;
        public static void Init (Context context)
        {
            _context = context;
        }


        /// <summary>
        /// Does nothing if Init was not called or the renderer's first child is not an Android
        /// WebView.
        /// </summary>
        public void Print(Xamarin.Forms.WebView content)
        {
            var renderer = Platform.CreateRenderer(content).ViewGroup.GetChildAt(0) as Android.Webkit.WebView;
            if (_context != null && renderer != null)
            {
                var version = Build.VERSION.SdkInt;
                var m_service = _context.GetSystemService(global::Android.Content.Context.PrintService) as PrintManager;
                // API 21 and later use the named adapter with default attributes; older levels use
                // the parameterless adapter.
                if ((int)version >= 21)
                {
                    m_service.Print("Print", renderer.CreatePrintDocumentAdapter("Print"), new PrintAttributes.Builder().Build());
                }
                else
                {
                    m_service.Print("Print",
                        renderer.CreatePrintDocumentAdapter(), null);
                }

            }
        }
    }
}
