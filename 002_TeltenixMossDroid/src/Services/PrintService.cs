/*
 * Prints the content of a Xamarin.Forms WebView through Android's PrintManager, using the Context
 * stored by Init. It builds a renderer for the view and takes its first child as the native
 * WebView. If that child is not a WebView or no Context was stored, nothing happens.
 */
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


        public void Print(Xamarin.Forms.WebView content)
        {
            var webView = Platform.CreateRenderer(content).ViewGroup.GetChildAt(0) as Android.Webkit.WebView;
            if (_context != null && webView != null)
            {
                var printManager = _context.GetSystemService(global::Android.Content.Context.PrintService) as PrintManager;
                // From Lollipop the adapter takes a document name and default attributes; older
                // versions use the parameterless overload.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    printManager.Print("Print", webView.CreatePrintDocumentAdapter("Print"), new PrintAttributes.Builder().Build());
                }
                else
                {
                    printManager.Print("Print",
                        webView.CreatePrintDocumentAdapter(), null);
                }

            }
        }
    }
}
