/*
 * Finds network nodes by multicasting a who-is query from each usable local IPv4 address and
 * parsing the replies into EthernetNode entries. StartContinuousDiscovery opens a
 * cMultiCastUdpStream per address, sends a first query and starts a repeating timer; each tick
 * resyncs the streams with the address list, sends the query again and, while PodWareOnline is
 * false, reports quiet nodes. OnRxBytes parses replies, updates the node table and raises
 * NodeFoundEvent. The table is shared by receive callbacks and the timer and is locked with
 * Monitor.TryEnter, so a busy lock makes that step skip rather than wait.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.PodConst;
using Daltetia.StackLib.Properties;

namespace Daltetia.StackLib
{
    public sealed class cEthernetDeviceDiscover : IDisposable
    {
        /// <summary>
        /// Period handed to the timer, both at the first start and on restarts through Enabled.
        /// </summary>
        private const int ContinuousDiscTime = 1000;
        /// <summary>
        /// Four ASCII bytes that open every query sent and must open every reply OnRxBytes accepts.
        /// </summary>
        private const string Delim = "$DDP";
        private const string MulticastAddress = "239.254.10.2";
        /// <summary>
        /// appSettings keys that point discovery at another address and ports (e.g. 127.0.0.1 to stay
        /// on this machine); without them MulticastAddress and the ports in StartContinuousDiscovery
        /// are used.
        /// </summary>
        private const string AddressSetting = "StackLib.DiscoveryAddress";
        /// <summary>
        /// Comma-separated ports such as "6002, 54077"; each entry is trimmed and parsed as a
        /// ushort, so a non-numeric or out-of-range entry makes StartContinuousDiscovery throw.
        /// </summary>
        private const string PortsSetting = "StackLib.DiscoveryPorts";
        /// <summary>
        /// Three-character ASCII type codes, compared against the three bytes that follow the
        /// delimiter in each datagram.
        /// </summary>
        private const string StrCommand = "CMD";
        private const string StrQueryWhoisUnConnected = "WUC";
        private const string StrResponseIAmHere = "IAH";

        /// <summary>
        /// Known nodes keyed by LocalHostName, the last four characters of the reported host name;
        /// the dictionary itself is the lock object for every read and write.
        /// </summary>
        private readonly Dictionary<string, EthernetNode> _ethernetNodes = new Dictionary<string, EthernetNode>();
        private readonly string _networkType;
        private readonly System.Net.IPAddress _multicastAddress;

        private readonly byte[] _delimBytes;
        private readonly int _delimBytesLen;
        private readonly byte[] _whoisUnConnectedBytes;
        private readonly int _whoisUnConnectedBytesLen;

        /// <summary>
        /// Age beyond which CheckForStaleNodes reports a node as stale.
        /// </summary>
        private readonly TimeSpan _staleTimeSpan;
        private bool _podWareOnline;
        private ThreadingTimer _continuousTimer;
        private bool _discovering;
        private bool _enabled;

        /// <summary>
        /// Port the streams are bound to; CheckStreams opens new streams only on this port, and
        /// only streams on it count as already present.
        /// </summary>
        private ushort _discoveryPort;

        private DiscoveryTypes _discoveryType;
        /// <summary>
        /// Set while a tick runs, so a tick that starts before the previous one has finished
        /// returns at once.
        /// </summary>
        private bool _inTimerTick;

        private List<cMultiCastUdpStream> _multicastStreamList;

        /// <summary>
        /// Shared by all instances: filled by the static constructor and replaced on every address
        /// change; readers take a ToList snapshot before they iterate.
        /// </summary>
        private static List<System.Net.IPAddress> _localIpAddresses;

        public delegate void NodeFoundDelegate(EthernetNode node);

        static cEthernetDeviceDiscover()
        {
            var localIpAddressesProvider = new LocalIpAddressesProvider();
            _localIpAddresses = localIpAddressesProvider.Fetch();
        }

        /// <summary>
        /// Subscribes to address changes and prepares the ASCII query bytes; the group address
        /// comes from appSettings and must parse, or IPAddress.Parse throws here.
        /// </summary>
        public cEthernetDeviceDiscover(string networkType)
        {
            _networkType = networkType;

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged +=
                NetworkChange_NetworkAddressChanged;

            _delimBytes = System.Text.Encoding.ASCII.GetBytes(Delim);
            _delimBytesLen = _delimBytes.Length;
            _whoisUnConnectedBytes = System.Text.Encoding.ASCII.GetBytes(StrQueryWhoisUnConnected);
            _whoisUnConnectedBytesLen = _whoisUnConnectedBytes.Length;

            _staleTimeSpan = TimeSpan.FromSeconds(15);
            _multicastAddress = System.Net.IPAddress.Parse(ConfigurationManager.AppSettings[AddressSetting] ?? MulticastAddress);
        }

        /// <summary>
        /// Static handler: a fresh list replaces the old one, and CheckStreams acts on the
        /// difference at the next tick.
        /// </summary>
        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            var localIpAddressesProvider = new LocalIpAddressesProvider();
            _localIpAddresses = localIpAddressesProvider.Fetch();
        }

        private enum MessageType
        {
            None,
            MsgQueryWhoIsUnConnected,
            MsgResponseIAmHere,
            MsgCommand
        }

        public event NodeFoundDelegate NodeFoundEvent;

        /// <summary>
        /// Raises NodeFoundEvent; OnRxBytes calls this for every accepted reply, repeats included,
        /// not only for new nodes.
        /// </summary>
        public void AddNewNodes(EthernetNode ethernetNode)
        {
            NodeFoundEvent?.Invoke(ethernetNode);
        }

        public bool PodWareOnline
        {
            private get => _podWareOnline;
            // Only a change to false does work. If a freshness subscriber exists and the lock is
            // free, each node is replaced by a copy stamped with the current time, so staleness is
            // measured from the moment the flag went false. The copies keep only the identity
            // fields, so device details such as DeviceName or ModelNumber are dropped.
            set
            {
                if (value == _podWareOnline) return;

                _podWareOnline = value;

                if (NodeFreshnessChangedEvent == null) return;

                if (_podWareOnline) return;

                if (!Monitor.TryEnter(_ethernetNodes)) return;

                try
                {
                    var lst = new List<EthernetNode>();

                    foreach (var node in _ethernetNodes.Values)
                    {
                        var ethernetNodeCopy = new EthernetNode
                        {
                            LocalHostName = node.LocalHostName,
                            NicIpAddress = node.NicIpAddress,
                            NodeHandle = node.NodeHandle,
                            NodeIpAddress = node.NodeIpAddress,
                            NodeName = node.NodeName,
                            Port = node.Port,
                            LastResponse = DateTime.Now
                        };
                        lst.Add(ethernetNodeCopy);
                    }

                    // The copies are built first and the table is then cleared and refilled, so
                    // the dictionary is never changed while its Values are being enumerated.
                    _ethernetNodes.Clear();

                    foreach (var node in lst) _ethernetNodes.Add(node.LocalHostName, node);
                }
                finally
                {
                    Monitor.Exit(_ethernetNodes);
                }
            }
        }

        public bool Enabled
        {
            get => _enabled;

            set
            {
                // Set before StartContinuousDiscovery, this only records the flag because the
                // timer does not exist yet, and StartContinuousDiscovery starts the timer whatever
                // the flag holds.
                _enabled = value;

                if (_continuousTimer == null) return;

                if (_enabled)
                    _continuousTimer.Start(ContinuousDiscTime);
                else
                    _continuousTimer.Stop();
            }
        }

        public event NodeFreshnessChanged NodeFreshnessChangedEvent;

        public delegate void NodeFreshnessChanged(string localHostName, bool freshness);

        /// <summary>
        /// Runs only with a subscriber and a free lock, and removes nothing, so a silent node is
        /// reported again on every tick until a reply refreshes its LastResponse; a node last heard
        /// 16 s ago is past the 15 s limit and is reported false.
        /// </summary>
        private void CheckForStaleNodes()
        {
            if (NodeFreshnessChangedEvent == null) return;

            if (!Monitor.TryEnter(_ethernetNodes)) return;

            try
            {
                foreach (var node in _ethernetNodes.Values)
                {
                    var ts = DateTime.Now.Subtract(node.LastResponse);

                    if (ts > _staleTimeSpan)
                    {
                        LoggingProvider.Log(
                            $"{nameof(cEthernetDeviceDiscover)}.CheckForStaleModes: Stale Ethernet node: {node.NodeName}, {ts}");

                        NodeFreshnessChangedEvent(node.LocalHostName, false);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_ethernetNodes);
            }
        }

        /// <summary>
        /// Stops and releases the timer, then detaches and disposes each stream; handlers are
        /// unhooked before disposal so no further callbacks reach this instance.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing) return;

            if (_continuousTimer != null)
            {
                _continuousTimer.Stop();
                _continuousTimer.Tick -= ContinuousTimer_Tick;
                _continuousTimer.Dispose();
                _continuousTimer = null;
            }

            if (_multicastStreamList == null) return;
            for (var i = 0; i < _multicastStreamList.Count; i++)
            {
                var stream = _multicastStreamList[i];
                if (stream == null) continue;
                stream.OnRxBytes -= OnRxBytes;
                stream.Dispose();
            }
            _multicastStreamList = null;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A second call returns at once. Streams are opened on the configured ports, a first query
        /// goes out at once rather than after a full timer period, and the port returned by
        /// CreateStreams becomes the port for streams added later.
        /// </summary>
        public void StartContinuousDiscovery()
        {
            if (_discovering)
            {
                return;
            }

            var ports = new ushort[] { 6002, 54077 };
            var portsSetting = ConfigurationManager.AppSettings[PortsSetting];
            if (portsSetting != null)
            {
                ports = portsSetting.Split(',').Select(p => ushort.Parse(p.Trim())).ToArray();
            }
            // The Garsanix discovery type is the extended one: replies carry the device fields.
            var discoveryType = DiscoveryTypes.Extended;
            _multicastStreamList = new List<cMultiCastUdpStream>();
            // Returns 0 when no address opened a stream; a console message is written, but the
            // timer is still started.
            var port = CreateStreams(ports, discoveryType, true);
            if (port == 0)
            {
                Console.WriteLine(Resources.String47);
            }
            _continuousTimer = new ThreadingTimer();
            _continuousTimer.Tick += ContinuousTimer_Tick;
            _continuousTimer.Start(ContinuousDiscTime);
            _discovering = true;
            _discoveryPort = port;
            _discoveryType = discoveryType;
            Discover();
        }

        /// <summary>
        /// Stamps LastResponse and stores the node under its LocalHostName, replacing any earlier
        /// entry as a whole. Returns true only for a new key, and false both for an update and when
        /// the lock was busy, in which case nothing is stored.
        /// </summary>
        private bool AddOrUpdateNode(EthernetNode ethernetNode)
        {
            if (Monitor.TryEnter(_ethernetNodes))
                try
                {
                    ethernetNode.LastResponse = DateTime.Now;

                    if (!_ethernetNodes.ContainsKey(ethernetNode.LocalHostName))
                    {
                        _ethernetNodes.Add(ethernetNode.LocalHostName, ethernetNode);
                        return true;
                    }

                    var ethernetNodeInList = _ethernetNodes[ethernetNode.LocalHostName];

                    _ethernetNodes.Remove(ethernetNodeInList.LocalHostName);
                    _ethernetNodes.Add(ethernetNode.LocalHostName, ethernetNode);
                }
                finally
                {
                    Monitor.Exit(_ethernetNodes);
                }

            return false;
        }

        /// <summary>
        /// Removal stops at the first stream whose address has vanished and returns, so with two
        /// vanished NICs the second is removed on the next tick, and no streams are added in that
        /// tick. Additions open a stream without the port-clash check for each address that has
        /// none on _discoveryPort. Exceptions are logged, not rethrown.
        /// </summary>
        private void CheckStreams()
        {
            try
            {
                // Snapshot taken because the address-change handler can replace the static list at
                // any moment.
                var currentAddressList = _localIpAddresses.ToList();
                // Removal

                if (_multicastStreamList != null)
                    for (var i = 0; i < _multicastStreamList.Count; i++)
                    {
                        var stream = _multicastStreamList[i];

                        if (!currentAddressList.Contains(stream.SourceIp))
                        {
                            LoggingProvider.Log($"cEthernetDeviceDiscover.CheckStreams: NIC at {stream.SourceIp} disappeared.");
                            _multicastStreamList.Remove(stream);
                            stream.OnRxBytes -= OnRxBytes;
                            stream.Dispose();
                            return;
                        }
                    }

                // Add
                foreach (var currentAddress in currentAddressList)
                {
                    if (_multicastStreamList == null) continue;

                    var found = false;

                    for (var i = 0; i < _multicastStreamList.Count; i++)
                    {
                        var stream = _multicastStreamList[i];

                        if (stream == null) continue;

                        if (stream.SourceIp.Equals(currentAddress) && stream.DiscoveryPort == _discoveryPort)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        LoggingProvider.Log($@"NIC at {currentAddress} appeared.");
                        CreateStream(currentAddress, _discoveryPort, _discoveryType, false);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingProvider.Log(ex);
            }
        }

        /// <summary>
        /// Streams are fixed up before the query goes out, so a NIC that has just appeared is
        /// queried in the same tick; stale checks run only while PodWareOnline is false.
        /// </summary>
        public void ContinuousTimer_Tick(object sender, EventArgs e)
        {
            if (_inTimerTick) return;

            _inTimerTick = true;

            CheckStreams();
            Discover();

            if (!_podWareOnline)
                CheckForStaleNodes();

            _inTimerTick = false;
        }

        /// <summary>
        /// Opens one multicast stream on the given local address and port. Only on success is it
        /// hooked to OnRxBytes, tagged with its port and type, added to the list, and its port
        /// stored in _discoveryPort.
        /// </summary>
        private bool CreateStream(System.Net.IPAddress ipAddress, ushort port, DiscoveryTypes type,
            bool checkPortClash)
        {
            var stream = new cMultiCastUdpStream();

            var success = stream.CreateStream(port, _multicastAddress, ipAddress, checkPortClash);
            if (success)
            {
                stream.OnRxBytes += OnRxBytes;
                stream.DiscoveryPort = port;
                stream.DiscoveryType = type;
                _discoveryPort = port;
                _multicastStreamList.Add(stream);
                return true;
            }

            return false;

        }

        /// <summary>
        /// For each local address, tries the ports in order and keeps the first that opens; only
        /// the last port gets the clash check, and only when checkPortClash is true. With {6002,
        /// 54077}, 6002 is tried without the check and 54077, if reached, with it. Returns the port
        /// that last succeeded across all addresses, or 0 if none did.
        /// </summary>
        private ushort CreateStreams(ushort[] ports, DiscoveryTypes discoveryType, bool checkPortClash)
        {
            ushort discoveryPort = 0;
            foreach (var address in _localIpAddresses.ToList())
            {
                foreach (ushort port in ports)
                {
                    bool lastPort = port == ports.Last();
                    bool success = CreateStream(address, port, discoveryType, checkPortClash && lastPort);
                    if (success)
                    {
                        discoveryPort = port;
                        break;
                    }
                }
                LoggingProvider.Log($@"NIC at {address} discovered.");
            }
            return discoveryPort;
        }

        /// <summary>
        /// Sends one query per stream, each naming that stream's own source address. A datagram is
        /// 15 bytes: 4 delimiter, 3 type, 4 IPv4 address and 4 zero bytes. The 40-byte buffer is
        /// cut to that size on the first pass and reused, and every later pass fills it exactly. A
        /// send failure is logged and skips the remaining streams for that round.
        /// </summary>
        private void Discover()
        {
            var buffer = new byte[40];
            var reserved = new byte[4]; // 4 bytes reserved
            try
            {
                if (_multicastStreamList == null) return;
                for (var i = 0; i < _multicastStreamList.Count; i++)
                {
                    var stream = _multicastStreamList[i];
                    using (var mstr = new MemoryStream(buffer))
                    {
                        mstr.Write(_delimBytes, 0, _delimBytesLen);
                        mstr.Write(_whoisUnConnectedBytes, 0, _whoisUnConnectedBytesLen);
                        mstr.Write(stream.SourceIp.GetAddressBytes(), 0, 4);
                        mstr.Write(reserved, 0, reserved.Length);
                        Array.Resize(ref buffer, (int)mstr.Position);
                    }

                    stream.SendMulticastBytes(buffer);
                }
            }
            catch (Exception ex)
            {
                LoggingProvider.Log(ex);
            }
        }

        /// <summary>
        /// Reply layout: delimiter, 3-byte type, for "IAH" a little-endian port, 4-byte node
        /// address, 4 flag bytes, 4 handle bytes, length-prefixed host name, length-prefixed node
        /// name, then Garsanix extras. Any short or malformed datagram throws and is logged.
        /// </summary>
        private void OnRxBytes(byte[] msg, System.Net.IPAddress receivedIp, DiscoveryTypes discoveryType)
        {
            try
            {
                var ethernetNode = new EthernetNode { NicIpAddress = receivedIp };

                var index = 0;

                var delim = new byte[4];

                Array.Copy(msg, index, delim, 0, delim.Length);

                var delimStr = System.Text.Encoding.ASCII.GetString(delim);

                // Datagrams that do not start with the delimiter are dropped without logging.
                if (delimStr != Delim) return;

                index += delim.Length;

                var messageType = new byte[3];

                Array.Copy(msg, index, messageType, 0, messageType.Length);

                var messageTypeStr = System.Text.Encoding.ASCII.GetString(messageType);

                index += messageType.Length;

                // Unknown type codes stay None; they still pass through the address and flag reads
                // but are dropped at the type check below.
                var msgType = MessageType.None;

                if (messageTypeStr == StrCommand)
                    msgType = MessageType.MsgCommand;
                else if (messageTypeStr == StrQueryWhoisUnConnected)
                    msgType = MessageType.MsgQueryWhoIsUnConnected;
                else if (messageTypeStr == StrResponseIAmHere) msgType = MessageType.MsgResponseIAmHere;

                var isGarsanixDiscoveryType = discoveryType == DiscoveryTypes.Extended;

                ushort port = 0;

                if (msgType == MessageType.MsgResponseIAmHere)
                {
                    // Little-endian: bytes 0x72, 0x17 give 0x1772 = 6002. Other message types have
                    // no port field, so Port becomes "0".
                    port = (ushort)(msg[index] | (msg[index + 1] << 8));
                    index += 2;
                }

                ethernetNode.Port = port.ToString();

                var nodeIpAddress = new byte[4];

                Array.Copy(msg, index, nodeIpAddress, 0, nodeIpAddress.Length);

                ethernetNode.NodeIpAddress = new System.Net.IPAddress(nodeIpAddress);

                index += nodeIpAddress.Length;

                var flags = new byte[4];

                Array.Copy(msg, index, flags, 0, flags.Length);

                index += flags.Length;

                // broadcast bit in flags
                if (flags[0] != 0) return;

                // Only IAH replies go past this point; queries and commands carry no node fields.
                if (msgType != MessageType.MsgResponseIAmHere) return;

                // Only the bytes at index+2 and index+3 contribute, as the top 16 bits: bytes 11
                // 22 33 44 give 0x44330000.
                uint handle = (uint)(msg[index + 3] << 24 | msg[index + 2] << 16);

                ethernetNode.NodeHandle = handle;

                index += 4;

                var len = msg[index++];

                var localHostName = new byte[len];

                Array.Copy(msg, index, localHostName, 0, localHostName.Length);

                var localHostNameStr = System.Text.Encoding.ASCII.GetString(localHostName);

                // The node key is the last four characters of the host name; a name shorter than
                // four characters makes Substring throw, and the outer catch drops the reply.
                ethernetNode.LocalHostName = localHostNameStr.Substring(localHostNameStr.Length - 4);

                index += localHostName.Length;

                len = msg[index++];

                var nodeName = new byte[len];

                Array.Copy(msg, index, nodeName, 0, nodeName.Length);

                ethernetNode.NodeName = System.Text.Encoding.ASCII.GetString(nodeName);

                // Cuts the name at the first NUL, so a zero-padded field yields just the text.
                var nullPos = ethernetNode.NodeName.IndexOf('\0');

                if (nullPos >= 0)
                    ethernetNode.NodeName = ethernetNode.NodeName.Remove(nullPos);

                index += nodeName.Length;

                // Extended replies carry a connection count, two length-prefixed names and 16-bit
                // little-endian fields; a count of exactly 2 selects the
                // InterfaceVersion/LindexType form, and any other count selects the older form
                // with four counts, InterfaceVersion 1 and LindexType -1.
                if (isGarsanixDiscoveryType)
                {
                    var numOfNetCon = msg[index];
                    index++;

                    var lenDeviceName = msg[index++];
                    var deviceName = new byte[lenDeviceName];
                    Array.Copy(msg, index, deviceName, 0, lenDeviceName);
                    ethernetNode.DeviceName = System.Text.Encoding.ASCII.GetString(deviceName);
                    index += lenDeviceName;

                    var lenModelName = msg[index++];
                    var modelName = new byte[lenModelName];
                    Array.Copy(msg, index, modelName, 0, lenModelName);
                    ethernetNode.ModelName = System.Text.Encoding.ASCII.GetString(modelName);
                    index += lenModelName;

                    // Low byte first: bytes 0x34, 0x12 give 0x1234.
                    ethernetNode.ModelNumber = (short)((msg[index + 1] << 8) | msg[index]);
                    index += 2;

                    ethernetNode.FirmwareVersion = (short)((msg[index + 1] << 8) | msg[index]);
                    index += 2;

                    ethernetNode.GarsanixProtocolType = (short)((msg[index + 1] << 8) | msg[index]);
                    index += 2;

                    if (numOfNetCon == 2)
                    {
                        ethernetNode.InterfaceVersion = (short)((msg[index + 1] << 8) | msg[index]);
                        index += 2;

                        ethernetNode.LindexType = (short)((msg[index + 1] << 8) | msg[index]);
                        index += 2;
                    }
                    else // backward compatibility. as if there were no extra info
                    {
                        ethernetNode.NumInputs = (short)((msg[index + 1] << 8) | msg[index]);
                        index += 2;

                        ethernetNode.NumOutputs = (short)((msg[index + 1] << 8) | msg[index]);
                        index += 2;

                        ethernetNode.NumDevicePresets = (short)((msg[index + 1] << 8) | msg[index]);
                        index += 2;

                        ethernetNode.NumModulePresets = (short)((msg[index + 1] << 8) | msg[index]);
                        index += 2;

                        ethernetNode.InterfaceVersion = 1;
                        ethernetNode.LindexType = -1;
                    }
                }
                else
                {
                    // Every device field is set to -1 or null to mark it as not reported.
                    ethernetNode.DeviceName = null;
                    ethernetNode.ModelName = null;
                    ethernetNode.ModelNumber = -1;
                    ethernetNode.FirmwareVersion = -1;
                    ethernetNode.GarsanixProtocolType = -1;
                    ethernetNode.NumInputs = -1;
                    ethernetNode.NumOutputs = -1;
                    ethernetNode.NumDevicePresets = -1;
                    ethernetNode.NumModulePresets = -1;
                    ethernetNode.InterfaceVersion = -1;
                    ethernetNode.LindexType = -1;
                }

                // The node is stored and NodeFoundEvent raised whether it is new or a repeat; the
                // return value is not used.
                AddOrUpdateNode(ethernetNode);

                // Subscriber exceptions are caught here, so they are logged apart from parse
                // errors.
                try
                {
                    AddNewNodes(ethernetNode);
                }
                catch (Exception ex)
                {
                    LoggingProvider.Log(ex);
                }
            }
            catch (Exception ex)
            {
                LoggingProvider.Log(ex.ToString());
            }
        }
    }
}
