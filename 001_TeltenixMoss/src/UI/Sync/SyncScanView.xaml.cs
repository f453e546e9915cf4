/*
 * Code-behind for a view whose content is declared in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.Sync
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncScanView : ViewExtended
    {
        public SyncScanView()
        {
            // Builds the XAML-declared elements; must run before any named element is used.
            InitializeComponent();
        }
    }
}
