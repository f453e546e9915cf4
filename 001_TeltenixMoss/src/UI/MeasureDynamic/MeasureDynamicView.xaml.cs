/*
 * Code-behind for a Xamarin.Forms view derived from ViewExtended, whose layout is defined in XAML
 * compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.MeasureDynamic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasureDynamicView : ViewExtended
    {
        #region Constructor

        public MeasureDynamicView()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }

        #endregion
    }
}
