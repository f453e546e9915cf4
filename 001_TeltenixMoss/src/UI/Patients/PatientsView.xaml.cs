/*
 * Code-behind for a compiled XAML view derived from ViewExtended, holding no logic beyond
 * construction.
 */
using Teltenix.Moss.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.Patients
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientsView : ViewExtended
    {
        public PatientsView()
        {
            // Builds the elements declared in the matching XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
