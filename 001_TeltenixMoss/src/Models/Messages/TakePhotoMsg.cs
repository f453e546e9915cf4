namespace Teltenix.Moss.Models.Messages
{
    /// <summary>
    /// Message envoyé par les viewmodels pour prendre une photo
    /// </summary>
    public class TakePhotoMsg
    {
    }
}
