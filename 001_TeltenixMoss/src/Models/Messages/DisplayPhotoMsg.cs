namespace Teltenix.Moss.Models.Messages
{
    /// <summary>
    /// Message indicating a picture must be displayed.
    /// </summary>
    public class DisplayPhotoMsg
    {
        /// <summary>
        /// The url of the picture.
        /// </summary>
        public string Url { get; set; }
    }
}
