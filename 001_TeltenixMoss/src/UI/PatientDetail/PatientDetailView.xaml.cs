/*
 * Code-behind for a XAML-compiled view deriving from ViewExtended that only loads its markup.
 */
using Teltenix.Moss.Controls;
using Teltenix.Moss.Helper;
using Teltenix.Moss.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.PatientDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientDetailView : ViewExtended
    {
        public PatientDetailView()
        {
            // Builds the XAML-declared elements; named elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
