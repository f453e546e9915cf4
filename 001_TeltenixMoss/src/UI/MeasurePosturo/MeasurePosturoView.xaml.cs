/*
 * Code-behind for a XAML view, compiled at build time, whose constructor builds the view from its
 * markup.
 */
namespace Teltenix.Moss.UI.MeasurePosturo {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Teltenix.Moss.Controls;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurePosturoView : ViewExtended {
        
        public MeasurePosturoView() {
            // This call must run before the view is used, or its XAML-declared elements do not
            // exist yet.
            this.InitializeComponent();
        }
    }
}
