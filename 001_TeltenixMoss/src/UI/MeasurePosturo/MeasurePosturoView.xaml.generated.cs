namespace Teltenix.Moss.UI.MeasurePosturo {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Teltenix.Moss.Controls;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MeasurePosturoView : Teltenix.Moss.Controls.ViewExtended {
        
        public MeasurePosturoView() {
            // Builds the controls declared in the XAML; their bindings resolve once a
            // BindingContext is assigned.
            this.InitializeComponent();
        }
    }
}
