/*
 * Outcome kinds for board communication: success, network, socket, seek and error states.
 */
namespace Teltenix.Moss.Models

{
    public enum BoardMsgType
    {
        Success,
        NoWifi,
        BadNetwork,
        SocketIssue,
        Unknow,
        Seek,
        Error
    }
}
