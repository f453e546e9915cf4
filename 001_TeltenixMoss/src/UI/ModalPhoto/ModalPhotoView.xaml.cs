/*
 * Code-behind for a XAML view compiled at build time; the constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.ModalPhoto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalPhotoView : Teltenix.Moss.Controls.ViewExtended
    {
        public ModalPhotoView()
        {
            InitializeComponent();
        }
    }
}
