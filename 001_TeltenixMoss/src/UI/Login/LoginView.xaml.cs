namespace Teltenix.Moss.UI.Login
{
    using Teltenix.Moss.Controls;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ViewExtended
    {
        public LoginView()
        {
            // Same layout as RegisterView; the bindings resolve against the LoginViewModel set as
            // BindingContext.
            InitializeComponent();
        }
    }
}
