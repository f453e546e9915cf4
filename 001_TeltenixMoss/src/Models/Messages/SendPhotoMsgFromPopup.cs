namespace Teltenix.Moss.Models.Messages
{
    /// <summary>
    /// Message envoyé aux Viewmodels pour savoir si une photo doit être envoyer au serveur
    /// </summary>
    public class SendPhotoMsgFromPopup
    {
        /// <summary>
        /// L'id de la mesure
        /// </summary>
        public System.Guid IdMeasure { get; set; }

        /// <summary>
        /// Le nom du fichier photo
        /// </summary>
        public string Filename { get; set; }

    }
}
