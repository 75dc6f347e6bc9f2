/*
 * Event data carrying the connection of a device whose connection has been established.
 */
using System;

namespace Daltetia.IO
{
    /// <summary>
    /// Device connected event arguments
    /// </summary>
    public sealed class DeviceConnectedEventArgs : EventArgs
    {
        private readonly IConnection _connection;

        public IConnection Connection => _connection;

        /// <summary>
        /// The connection is stored once here and exposed read-only afterwards.
        /// </summary>
        public DeviceConnectedEventArgs(IConnection connection)
        {
            _connection = connection;
        }
    }
}
