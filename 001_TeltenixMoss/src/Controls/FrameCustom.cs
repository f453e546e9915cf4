using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Card frame of the pages. The XAML sets only Frame's own properties.
    /// </summary>
    public class FrameCustom : Frame
    {
    }
}
