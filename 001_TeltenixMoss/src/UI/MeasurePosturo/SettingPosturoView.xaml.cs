/*
 * Code-behind for a view whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Teltenix.Moss.UI.MeasurePosturo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingPosturoView : Controls.ViewExtended
	{
		public SettingPosturoView ()
		{
			// Builds the XAML-declared controls; named elements are null until this runs.
			InitializeComponent ();
		}
	}
}
