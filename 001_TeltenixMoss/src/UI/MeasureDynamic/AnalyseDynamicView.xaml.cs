/*
 * A data template whose content is defined in its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.MeasureDynamic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyseDynamicView : DataTemplate
    {
        public AnalyseDynamicView()
        {
            // Builds the template's content from the XAML.
            InitializeComponent();
        }
    }
}
