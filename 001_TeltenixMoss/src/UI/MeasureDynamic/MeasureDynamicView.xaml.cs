using Teltenix.Moss.Data.Sync;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Teltenix.Moss.Utils;
using Teltenix.Moss.Utils.Device;
using Teltenix.Moss.Data.Settings;
using Teltenix.Moss.Controls;
using Teltenix.Moss.Utils.Device.ExternalSharing;
using Teltenix.Moss.Localization;
using Teltenix.Moss.Data.Measure.Spirometry;
using Teltenix.Moss.Utils.Dialog;
using Teltenix.Moss.Utils.Extensions;
using Teltenix.Moss.Data.Measure.PFmetre;
using Teltenix.Moss.Data.Ressources;

namespace Teltenix.Moss.UI.MeasureDynamic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasureDynamicView : ViewExtended
    {
        #region Constructor

        /// <summary>
        /// No BindingContext is set here, so the title, preview and buttons bind nothing until one
        /// is assigned.
        /// </summary>
        public MeasureDynamicView()
        {
            // Builds the toolbar, preview and buttons from the compiled XAML.
            InitializeComponent();
        }

        #endregion
    }
}
