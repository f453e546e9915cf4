/*
 * Exception type with a no-argument constructor and one taking a message, both passed to
 * Exception.
 */
using System;

namespace Teltenix.Moss.Exceptions
{
    /// <summary>
    /// DEvice not connected
    /// </summary>
    public class DeviceNotConnectedException : Exception
    {
        public DeviceNotConnectedException() : base() {}

        public DeviceNotConnectedException(string infoEx) : base(infoEx) {}
    }
}
