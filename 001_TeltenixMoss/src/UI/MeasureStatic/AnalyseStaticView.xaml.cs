/*
 * A data template whose layout comes from its paired XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.MeasureStatic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyseStaticView : DataTemplate
    {
        public AnalyseStaticView()
        {
            // Builds the template's content from that markup; without this call the template stays
            // empty.
            InitializeComponent();
        }
	}
}
