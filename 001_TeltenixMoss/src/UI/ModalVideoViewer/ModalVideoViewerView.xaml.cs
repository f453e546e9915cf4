/*
 * Code-behind for a compiled XAML view; its constructor only builds the layout declared in markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.ModalVideoViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalVideoViewerView : Controls.ViewExtended
    {
        public ModalVideoViewerView()
        {
            InitializeComponent();
        }
    }
}
