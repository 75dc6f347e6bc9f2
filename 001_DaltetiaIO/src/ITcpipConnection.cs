/*
 * Network endpoint of a connection: IP address, port number and MAC address text.
 */
using System.Net;

namespace Daltetia.IO
{
    public interface ITcpipConnection
    {
        IPAddress Address { get; }

        ushort PortNo { get; }

        string MacAddress { get; }
    }
}
