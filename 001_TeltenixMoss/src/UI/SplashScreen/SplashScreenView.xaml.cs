/*
 * Code-behind for a XAML-compiled splash page that hides the navigation bar, then loads its XAML
 * content.
 */
using System.Runtime.CompilerServices;
using Teltenix.Moss.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.SplashScreen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreenView : ViewExtended
    {

        #region Constructeur
        public SplashScreenView()
        {
            // Attached property, read only when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
        #endregion
    }
}
