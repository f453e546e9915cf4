/*
 * A DataTemplate compiled from XAML; its constructor loads the markup-defined template content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.MeasurePosturo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysePosturoView : DataTemplate
    {
        public AnalysePosturoView()
            {
                // Generated from the paired XAML file; builds the template's content.
                InitializeComponent();
            }
    }
}
