using Xamarin.Forms;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Note editor of the analysis pages. The XAML sets only Editor's own properties.
    /// </summary>
    public class ExtendedEditor : Editor
    {
    }
}
