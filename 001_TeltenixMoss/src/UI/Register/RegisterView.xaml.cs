/*
 * Code-behind for a view whose XAML is compiled at build time; the constructor only loads that
 * markup.
 */
namespace Teltenix.Moss.UI.Register
{
    using Teltenix.Moss.Controls;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterView : ViewExtended
    {
        public RegisterView()
        {
            // Elements declared in the XAML do not exist until this call creates them.
            InitializeComponent();
        }
    }
}
