/*
 * Code-behind for a XAML-compiled content view whose constructor only builds the view from its
 * markup.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;


namespace Teltenix.Moss.UI.MeasureDynamic.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneFoot : ContentView
    {
        public OneFoot ()
        {
            // Builds the markup's elements, so named children stay null until this call returns.
            InitializeComponent ();
        }
    }
}
