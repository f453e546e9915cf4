/*
 * Code-behind that only loads the compiled XAML layout and exposes a public field, true by
 * default.
 */
using Teltenix.Moss.UI.MeasureStatic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.MeasureDynamic.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoFoot : ContentView
    {
        public TwoFoot()
        {
            InitializeComponent();
        }

        public bool isTwoFeetVisible = true;
    }
}
