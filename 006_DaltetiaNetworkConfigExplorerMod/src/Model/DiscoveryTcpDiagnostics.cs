using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Diagnostics;

namespace Daltetia.NetworkConfig.Explorer.Module.Model
{
    /// <summary>
    /// Checks whether a discovered device can be reached from the adapter it was heard on: first the
    /// route the OS would take to it (a connected UDP socket sends nothing, it only picks the local
    /// address), then, when asked, a TCP connection from that adapter to the device.
    /// </summary>
    internal static class DiscoveryTcpDiagnostics
    {
        /// <summary>
        /// The port probed when the device reports no usable port of its own (its FTP service).
        /// </summary>
        internal const int DefaultProbePort = 21;

        internal enum ConnectivityDiagnosisKind
        {
            Reachable,
            WrongEgressInterface,
            NoRoute,
            NoAnswer,
            OperationCancelled,
        }

        internal sealed class ConnectivityDiagnosis
        {
            public ConnectivityDiagnosisKind Kind { get; set; }
            public string Summary { get; set; }
            public string Details { get; set; }

            /// <summary>
            /// The index of the interface the OS sends the device's traffic out of; 0 when not known.
            /// </summary>
            public int EgressInterfaceIndex { get; set; }
        }

        internal static int ProbePortFor(int devicePort)
            => devicePort > IPEndPoint.MinPort && devicePort <= IPEndPoint.MaxPort ? devicePort : DefaultProbePort;

        /// <summary>
        /// The TCP connection is made only when probeTcp is set; a refused connection counts as
        /// reachable, because the device answered. Cancelling ct cancels the returned task.
        /// </summary>
        internal static async Task<ConnectivityDiagnosis> DiagnoseAsync(IPAddress deviceIp, IPAddress nicAddress, TimeSpan timeout,
            IEventAggregator eventAggregator, int port, CancellationToken ct, bool probeTcp = true)
        {
            ct.ThrowIfCancellationRequested();

            IPAddress egress;
            try
            {
                egress = EgressAddress(deviceIp, port);
            }
            catch (SocketException e)
            {
                return new ConnectivityDiagnosis
                {
                    Kind = ConnectivityDiagnosisKind.NoRoute,
                    Summary = $"No route to {deviceIp}",
                    Details = $"This PC has no route to {deviceIp}: {e.Message}",
                };
            }

            if (!egress.Equals(nicAddress))
            {
                return new ConnectivityDiagnosis
                {
                    Kind = ConnectivityDiagnosisKind.WrongEgressInterface,
                    Summary = $"Traffic for {deviceIp} leaves from {egress}",
                    Details = $"The route to {deviceIp} leaves from {egress}, not from {nicAddress}.",
                    EgressInterfaceIndex = InterfaceIndexOf(egress, eventAggregator),
                };
            }

            if (!probeTcp)
                return Reachable(deviceIp, $"The route to {deviceIp} leaves from {nicAddress}.");

            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                Task connect;
                try
                {
                    socket.Bind(new IPEndPoint(nicAddress, 0));
                    connect = Task.Factory.FromAsync(socket.BeginConnect, socket.EndConnect, new IPEndPoint(deviceIp, port), null);
                }
                catch (SocketException e)
                {
                    return NoAnswer(deviceIp, port, e.Message);
                }

                // Closing the socket on a timeout faults the pending connect: observe it.
                _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);

                var finished = await Task.WhenAny(connect, Task.Delay(timeout, ct)).ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                if (finished != connect)
                    return NoAnswer(deviceIp, port, $"No answer within {timeout.TotalSeconds:0} s.");

                try
                {
                    await connect.ConfigureAwait(false);
                    return Reachable(deviceIp, $"{deviceIp} accepted a connection on port {port} from {nicAddress}.");
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    return Reachable(deviceIp, $"{deviceIp} answered on port {port} from {nicAddress}.");
                }
                catch (SocketException e)
                {
                    return NoAnswer(deviceIp, port, e.Message);
                }
            }
        }

        private static ConnectivityDiagnosis Reachable(IPAddress deviceIp, string details) => new ConnectivityDiagnosis
        {
            Kind = ConnectivityDiagnosisKind.Reachable,
            Summary = $"{deviceIp} is reachable",
            Details = details,
        };

        private static ConnectivityDiagnosis NoAnswer(IPAddress deviceIp, int port, string reason) => new ConnectivityDiagnosis
        {
            Kind = ConnectivityDiagnosisKind.NoAnswer,
            Summary = $"{deviceIp} does not answer",
            Details = $"{deviceIp} did not answer a connection on port {port}: {reason}",
        };

        /// <summary>
        /// The local address the OS picks for traffic to the device. Connecting a UDP socket sends
        /// nothing.
        /// </summary>
        private static IPAddress EgressAddress(IPAddress deviceIp, int port)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(deviceIp, port);
                return ((IPEndPoint)socket.LocalEndPoint).Address;
            }
        }

        private static int InterfaceIndexOf(IPAddress localAddress, IEventAggregator eventAggregator)
        {
            try
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(localAddress)));
                return nic?.GetIPProperties().GetIPv4Properties()?.Index ?? 0;
            }
            catch (NetworkInformationException e)
            {
                eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Exception = e,
                    Details = $"Could not read the interface index of {localAddress}",
                    Title = "DiscoveryTcpDiagnostics",
                });
                return 0;
            }
        }
    }
}
