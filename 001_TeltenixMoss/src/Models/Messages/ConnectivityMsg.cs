namespace Teltenix.Moss.Models.Messages
{
    /// <summary>
    /// Message indiquant un changement de connectivité
    /// </summary>
    public class ConnectivityMsg
    {
    }
}
