/*
 * Code-behind for a view whose XAML is compiled at build time; it adds nothing beyond loading that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Teltenix.Moss.UI.MeasureStatic;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.MeasureCarousel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasureCarouselView : ViewExtended
    {
        public MeasureCarouselView()
        {
            // Builds the XAML-declared elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
