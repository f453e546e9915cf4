/*
 * Code-behind for a XAML-compiled view that does nothing beyond loading its markup.
 */
using Teltenix.Moss.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Teltenix.Moss.UI.Parameters
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ParametersView : ViewExtended
	{
		public ParametersView()
		{
			// Builds the elements declared in XAML, which are unavailable before this call.
			this.InitializeComponent();
		}
	}
}
