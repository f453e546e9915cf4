namespace Teltenix.Moss.Models.Messages
{
    /// <summary>
    /// Message indicating the board dynamic mesure is ended normaly.
    /// </summary>
    public class BoardDynamicEnded
    {
    }
}
