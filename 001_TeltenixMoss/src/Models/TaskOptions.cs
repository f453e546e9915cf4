using System;

namespace Teltenix.Moss.Models
{

    /// <summary>
    /// Enum TaskOptions
    /// </summary>
    [Flags]
    public enum TaskOptions
    {
        /// <summary>
        /// The none
        /// </summary>
        None = 0x00000000,
        /// <summary>
        /// The dont change busy
        /// </summary>
        DontChangeBusy = 0x00000001,
        /// <summary>
        /// The dont handle exception
        /// </summary>
        DontHandleException = 0x00000002
    }

}
