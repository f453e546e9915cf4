/*
 * Code-behind for a XAML-compiled view derived from ViewExtended; its markup defines all content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Teltenix.Moss.Controls;

namespace Teltenix.Moss.UI.MeasureDynamic
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingDynamicView : ViewExtended
	{
		public SettingDynamicView()
		{
			// Named XAML elements stay null until this call runs.
			InitializeComponent();
		}
	}
}
