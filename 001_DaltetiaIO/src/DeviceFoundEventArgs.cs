/*
 * Event data that passes a found connection to handlers, fixed when the event is created.
 */
using System;

namespace Daltetia.IO
{
    public sealed class DeviceFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly, so handlers can read the connection but cannot replace it.
        /// </summary>
        private readonly IConnection _connection;
        public IConnection Connection => _connection;
        
        public DeviceFoundEventArgs(IConnection connection)
        {
            _connection = connection;
        }
    }
}
