/*
 * Code-behind for a XAML view, compiled at build time and loaded on construction.
 */
using Teltenix.Moss.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.MeasureStatic
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MeasureStaticView : ViewExtended
    {
        public MeasureStaticView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
