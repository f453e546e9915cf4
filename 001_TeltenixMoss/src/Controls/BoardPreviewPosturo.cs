using Teltenix.Moss.Models;

namespace Teltenix.Moss.Controls
{
    /// <summary>
    /// Heat map of a Posturo measure with the centre-of-pressure paths, drawn up to the bound
    /// Position (all of them at 0).
    /// </summary>
    public class BoardPreviewPosturo : BoardPreviewVideo
    {
        public BoardPreviewPosturo()
        {
            MeasureType = MeasureType.Posturo;
        }
    }
}
