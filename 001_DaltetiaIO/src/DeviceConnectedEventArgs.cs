/*
 * Event data that wraps the IConnection of a connected device; the connection is set only at
 * construction.
 */
using System;

namespace Daltetia.IO
{ 
    public sealed class DeviceConnectedEventArgs : EventArgs
    {
        private readonly IConnection _connection;
        public IConnection Connection => _connection;

        public DeviceConnectedEventArgs(IConnection connection)
        {
            _connection = connection;
        }
    }
}
