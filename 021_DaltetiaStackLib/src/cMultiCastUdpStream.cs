/*
 * Opens two UDP sockets for a discovery exchange. One is bound to the local source address on a
 * derived high port and sends to the destination. The other is bound to the shared port and
 * receives. CreateStream must run first: it joins the group only for a multicast destination, and
 * on failure it logs a diagnosis and disposes whatever it opened. Received datagrams are raised
 * through OnRxBytes from a receive loop that re-arms itself. Dispose closes and nulls both
 * sockets, which ends the loop and turns later sends into no-ops.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Daltetia.NetworkDiagnostics;
using Daltetia.PodConst;                             // LoggingProvider, DiscoveryTypes

namespace Daltetia.StackLib
{
    public sealed class cMultiCastUdpStream : IDisposable
    {
        public delegate void OnRxBytesDelegate(byte[] byData, IPAddress ipaddress, DiscoveryTypes dicoveryType);
        public event OnRxBytesDelegate OnRxBytes;

        private UdpClient _multiCastClientTx;
        private UdpClient _multiCastClientRx;
        private IPEndPoint _multicastEndpointTx;  // for sending
        private IPEndPoint _multicastEndpointRx;  // for receiving

        private IPAddress _destipadd;
        private IPAddress _sourceipadd;

        public IPAddress MulticastIp { get { return _destipadd; } }
        public IPAddress SourceIp { get { return _sourceipadd; } }
        public ushort DiscoveryPort { get; set; }

        private DiscoveryTypes _discoveryType = DiscoveryTypes.None;
        public DiscoveryTypes DiscoveryType { get { return _discoveryType; } set { _discoveryType = value; } }

        /// <summary>
        /// Because this flag is static, the detailed diagnosis is logged at most once per process
        /// across all instances, and only for a call that passes CheckPortClash.
        /// </summary>
        private static bool _socketExceptionDisplayed = false;

        public bool CreateStream(Int32 Port, IPAddress destipaddress, IPAddress sourceipaddress, bool CheckPortClash)
        {
            try
            {
                _destipadd = destipaddress;
                _sourceipadd = sourceipaddress;

                var byDestAdd = destipaddress.GetAddressBytes();
                var SrcPort = byDestAdd[2] + byDestAdd[3] + Port;
                if (SrcPort < 49152)
                {
                    SrcPort += 49152; // IANA port assignment recommendation  
                }
                // A unicast destination (discovery pointed at this machine) has no group to join.
                var joinGroup = (byDestAdd[0] & 0xF0) == 0xE0;

                // now need to join the multicast group and start receiving
                _multiCastClientTx = new UdpClient(new IPEndPoint(SourceIp, SrcPort));
                // The mask keeps the top four bits, and 0xE0 there means a first octet of 224–239,
                // the IPv4 multicast range. A unicast destination therefore skips both joins.
                if (joinGroup) _multiCastClientTx.JoinMulticastGroup(MulticastIp, sourceipaddress);
                _multiCastClientTx.MulticastLoopback = false;

                // Sends go to Port itself on the destination address, not to the derived local
                // port.
                _multicastEndpointTx = new IPEndPoint(MulticastIp, Port);

                _multiCastClientRx = new UdpClient();
                _multicastEndpointRx = new IPEndPoint(_sourceipadd, Port);
                // Both options are set before Bind because they only affect the bind. They let
                // other sockets bind the same address and port.
                _multiCastClientRx.Client.ExclusiveAddressUse = false;
                _multiCastClientRx.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _multiCastClientRx.Client.Bind(_multicastEndpointRx);
                if (joinGroup) _multiCastClientRx.JoinMulticastGroup(MulticastIp, _sourceipadd);
                _multiCastClientRx.Client.MulticastLoopback = false;

                // The client is passed as state so ReceiveAsync can finish and re-arm on the same
                // socket.
                _multiCastClientRx.BeginReceive(new AsyncCallback(ReceiveAsync), _multiCastClientRx);

                return (true);
            }
            catch (SocketException ex)
            {
                LoggingProvider.Log(ex);

                if ((_socketExceptionDisplayed == false) && CheckPortClash)
                {
                    var errorMessage = new System.Text.StringBuilder("Cannot access the network");
                    switch (ex.SocketErrorCode)
                    {
                        case SocketError.AccessDenied:
                            // On access denied, this looks for UDP sockets holding this exact
                            // address and port. Only if none are found does it fall back to TCP
                            // sockets on the same port at any address.
                            var svcUdp = new UdpConnectionsSnapshotService();
                            var snapshotUdp = svcUdp.FetchAll();
                            
                            var clientsUdp = snapshotUdp.Where(c => c.LocalPort == Port && c.LocalAddress.Equals(sourceipaddress)).OfType<ConnectedClientProcessInfoBase>().ToList();
                            
                            if (!clientsUdp.Any())
                            {
                                var svcTcp = new TcpConnectionsSnapshotService();
                                var snapshotTcp = svcTcp.FetchAll();

                                clientsUdp.AddRange(snapshotTcp.Where(t => t.LocalPort == Port));
                            }

                            if (clientsUdp.Count == 0)
                            {
                                errorMessage.Append(" -  please check your firewall, anti-virus, and VPN settings.");
                            }
                            else
                            {
                                // A process that is still running is named in the message. If
                                // every match has exited, the message says the port was freed and
                                // suggests reconnecting.
                                var thiefClient = clientsUdp.FirstOrDefault(i => i.IsProcessExecuting);

                                if (thiefClient != null)
                                {
                                    errorMessage.AppendFormat("\nPort {0} is being used by process [{1}].  You must close [{1}] to continue.", Port, thiefClient.ProcessName);
                                }
                                else
                                {
                                    errorMessage.AppendFormat("\nPort {0} was being used process that has now terminated.  Try re-connecting again.", Port);
                                }

                                var connectionSummary = new System.Text.StringBuilder("\r\nPort Usage\r\n");
                                clientsUdp.ForEach(c => connectionSummary.AppendLine(c.ToString()));
                                
                                LoggingProvider.Log(connectionSummary.ToString());
                            }
                            break;

                        case SocketError.TooManyOpenSockets:
                        case SocketError.InProgress:
                        case SocketError.AlreadyInProgress:
                        case SocketError.AddressAlreadyInUse:
                        case SocketError.IsConnected:
                        case SocketError.ProcessLimit:
                            errorMessage.Append(" -  is another instance running?");
                            break;

                        default:
                            break;
                    }

                    errorMessage.AppendFormat("\n  Error code is '{0}'.", ex.SocketErrorCode);
                    LoggingProvider.Log(errorMessage.ToString());
                    _socketExceptionDisplayed = true;
                }

                LoggingProvider.Log(string.Format("CreateStream Ex = {0}", ex));
                // Disposing here also releases the send socket when the failure came later, at the
                // receive socket.
                Dispose();
                return (false);
            }
            catch(Exception ex)
            {
                LoggingProvider.Log(string.Format("CreateStream Ex = {0}", ex));
                Dispose();
                return (false);
            }
        }

        public void SendMulticastBytes(byte[] byData)
        {
            try
            {
                // The arguments are evaluated only when the client exists, so after Dispose or a
                // failed CreateStream the call does nothing. Send errors are logged, not thrown.
                _multiCastClientTx?.Send(byData, byData.Length, _multicastEndpointTx);
            }
            catch(Exception ex)
            {
                LoggingProvider.Log(ex);
            }
        }

        void ReceiveAsync(IAsyncResult result)
        {
            // The state should be the UdpClient handed to BeginReceive; anything else ends the
            // loop.
            if(!(result.AsyncState is UdpClient client))
            {
                return;
            }

            var remote = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                // A client whose socket is gone stops the loop without re-arming.
                if (client.Client == null)
                {
                    return;
                }

                // remote receives the sender's endpoint but is not used. Handlers get the local
                // source address and the current DiscoveryType instead.
                var receiveBytes = client.EndReceive(result, ref remote);

                // delegate object and host being discovered
                OnRxBytes?.Invoke(receiveBytes, _sourceipadd, DiscoveryType);


                // Because the receive is re-armed only after the handlers return, datagrams on
                // this socket are delivered one at a time.
                client.BeginReceive(new AsyncCallback(ReceiveAsync), client);
            }
            catch (ObjectDisposedException ex)
            {
                // fired extra times on closing UdpClient but no real effect
                LoggingProvider.Log(ex);
            }
            catch (NullReferenceException nrex)
            {
                LoggingProvider.Log(nrex);
            }
            catch (Exception ex)
            {
                // The two cases above end the loop. Any other exception, including one thrown by
                // an OnRxBytes handler, re-arms the receive, and a failed re-arm is only logged.
                LoggingProvider.Log(ex);
                try
                {
                    client.BeginReceive(new AsyncCallback(ReceiveAsync), client);
                }
                catch (Exception rex)
                {
                    LoggingProvider.Log(rex);
                }
            }
        }

        void Dispose(bool disposing)
        {
            // There is no finalizer, so this runs only through Dispose() with disposing set to
            // true.
            if (!disposing)
            {
                return;
            }

            // Closing the receive socket completes its pending receive, and ReceiveAsync then ends
            // the loop.
            if (_multiCastClientRx != null)
            {
                _multiCastClientRx.Close();
                _multiCastClientRx.Dispose();
                _multiCastClientRx = null;
            }

            if (_multiCastClientTx != null)
            {
                _multiCastClientTx.Close();
                _multiCastClientTx.Dispose();
                _multiCastClientTx = null;
            }

            // Nulling every field makes a second Dispose a no-op and lets CreateStream build fresh
            // sockets.
            _multicastEndpointRx = null;
            _multicastEndpointTx = null;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
