/*
 * Platform printing hook that receives a WebView to print.
 */
using Xamarin.Forms;

namespace Teltenix.Moss.Services
{
    public interface IPrintService
    {
        void Print(WebView content);
    }
}
