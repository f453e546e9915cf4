/*
 * Code-behind for a view whose XAML markup is compiled at build time and loaded when constructed.
 */
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.ModalPhotoViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalPhotoViewerView : Controls.ViewExtended
    {
        public ModalPhotoViewerView()
        {
            // Builds the elements declared in the XAML, so named elements are unset until this
            // call runs.
            this.InitializeComponent();
        }
    }
}
