/*
 * Connects Ethernet device discovery to a network of nodes reached through the cLinkOi link held
 * in MyLink. The discovery object raises a node-found event, and the handler checks the reported
 * device against the local NIC and the existing nodes. It then reconnects a known node, creates
 * and connects a new one, or changes a node's handle. Going online or offline, progress and
 * message polling pass straight to MyLink, so MyLink must be set before any of them are used.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using Daltetia.GarsanixLib;
using Daltetia.PodConst;
using Daltetia.StackLib.Properties;

namespace Daltetia.StackLib
{
    public abstract class cNetworkOi : cNetwork
    {
        #region Members
        /// <summary>
        /// Created in the constructor and released in Dispose, which also unhooks the node-found
        /// handler.
        /// </summary>
        protected cEthernetDeviceDiscover EthernetDevDiscovery;

        /// <summary>
        /// Event handler used to notify consumers about the end of a transaction.
        /// </summary>
        public EventHandler EndOfTransactionEventHandler;

        /// <summary>
        /// Keeps the node-found handler from being entered again while it is still running; events
        /// that arrive meanwhile are ignored.
        /// </summary>
        private bool _bInFoundEvent;
        #endregion

        #region Constructors
        private readonly FindDevicesOnLanProvider _devicesOnLan;
        private readonly NetworkAddressParserProvider _addressParser;
        private readonly MacAddressFormatterProvider _macAddressFormatter;

        protected cNetworkOi(FileVersionInfo fvi) : base(fvi)
        {
            _devicesOnLan = new FindDevicesOnLanProvider();
            _addressParser = new NetworkAddressParserProvider();
            _macAddressFormatter = new MacAddressFormatterProvider();

            EthernetDevDiscovery = new cEthernetDeviceDiscover("Ethernet");
            EthernetDevDiscovery.NodeFoundEvent += EthernetDevDiscovery_NodeFoundEvent;
        }
        #endregion

        #region Properties
        public cLinkOi MyLink { get; set; }

        /// <summary>
        /// Reads MyLink directly, so it throws if no link has been assigned.
        /// </summary>
        public override int Progress => MyLink.Progress;

        public override int Rate { get => 0; set { } }
        #endregion

        public void Test()
        {
        }

        #region Delegates
        public delegate void DeviceDiscoveryMessageReceivedDelegate(object netnode, cNetwork network);
        
        public event DeviceDiscoveryMessageReceivedDelegate DeviceDiscoveryMessageReceived;
        #endregion

        #region IDisposable
        /// <summary>
        /// Only a disposing call releases the discovery object; the base class is disposed either
        /// way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeEthernetDevDiscovery();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region cNetwork
        protected void ChangeNodeConnectionStatus(uint uLinkAddress)
        {
            // Acts only when a node has this link address: it marks the node as Ethernet, records
            // it as connected, then resolves its handle by link address.
            var node = FindNodeFromLinkAddress(uLinkAddress);
            if(node == null)
                return;

            node.IsEthernetNode = true;
            ChangeDeviceConnection(node, true, Resources.String20);
            GetHandleByLink(uLinkAddress, true);
        }

        public override bool GoOnline()
        {
            return MyLink.GoOnline();
        }

        protected void NotifyEndOfTransaction()
        {
            EndOfTransactionEventHandler?.Invoke(this, new EventArgs());
        }

        public override void GoOffline()
        {
            MyLink.GoOffline();
        }
        #endregion

        #region helpers
        private void DisposeEthernetDevDiscovery()
        {
            if(EthernetDevDiscovery == null)
                return;

            EthernetDevDiscovery.NodeFoundEvent -= EthernetDevDiscovery_NodeFoundEvent;
            EthernetDevDiscovery.Dispose();
            EthernetDevDiscovery = null;
        }

        public override ILink Linkref => MyLink;
        protected override ILink Link => MyLink;

        /// <summary>
        /// Empty here, so discovery opens no connection unless a derived class overrides this
        /// method.
        /// </summary>
        protected virtual void CreateIpConnection(cNetNode node, IPAddress localIp, int port)
        {
        }
        #endregion

        private void EthernetDevDiscovery_NodeFoundEvent(EthernetNode node)
        {
            var port = node.Port; 
            var version = node.InterfaceVersion;
            var deviceIpAddress = node.NodeIpAddress;
            var localHostName = node.LocalHostName;
            var nodeName = node.NodeName;
            var nodeHandle = node.NodeHandle;
            var nicIpAddress = node.NicIpAddress;
            var firmwareVersion = node.FirmwareVersion;
            var modelNumber = node.ModelNumber;
            var modelName = node.ModelName;
            var deviceName = node.DeviceName;
            var LindexType = node.LindexType;

            // Devices that report an interface version below 1 are ignored before the re-entry
            // guard is taken.
            if (version < 1)
            {
                Debug.WriteLine(Resources.String21);
                return;
            }

            if (_bInFoundEvent)
            {
                return;
            }

            try
            {
                _bInFoundEvent = true;

                // A device claiming the NIC's own address is treated as an address conflict and is
                // not added.
                if (Equals(deviceIpAddress, nicIpAddress))
                {
                    var message = string.Format("Device discovered with same IP address as local NIC={0}", nicIpAddress);
                    LoggingProvider.Log("EthernetDevDiscovery_NodeFoundEvent: " + message);
                    DevicesDiscoveredWithSameIpAddress();
                    return;
                }

                // The device must be in the NIC's subnet, judged with that NIC's mask; otherwise
                // it is reported and skipped.
                var subnetMask = NetworkAddressParserProvider.GetSubnetMask(nicIpAddress);
                var isSameSubnet = _addressParser.IsInSameSubnet(nicIpAddress, deviceIpAddress, subnetMask);
                if (!isSameSubnet)
                {
                    DeviceDiscoveredOnDifferentSubnet();
                    LoggingProvider.Log(string.Format("EthernetDevDiscovery_NodeFoundEvent: Cannot connect to device '{0}' with invalid address: discovered on NIC={1} with IP={2}", nodeName, nicIpAddress, deviceIpAddress));
                    return;
                }

                // The MAC address is looked up by IP in the list of devices on the LAN. When
                // found, it is stored on the node and added to the log line.
                var devicesOnLan = _devicesOnLan.FatchAll();
                var macAddressInfo = string.Empty;
                var pmac = devicesOnLan.FirstOrDefault(device => Equals(device.Key, deviceIpAddress)).Value;
                if (pmac != null)
                {
                    macAddressInfo = ", MAC=" + _macAddressFormatter.Format(pmac);
                }
                LoggingProvider.Log(string.Format("EthernetDevDiscovery_NodeFoundEvent: Found device: IP={1}, port={0}, LocalHostName='{2}', NodeName='{3}', Handle={4:X4}{5}", port, deviceIpAddress, localHostName, nodeName, nodeHandle, macAddressInfo));
                
                var deviceIpAddressInt = BitConverter.ToInt32(deviceIpAddress.GetAddressBytes(), 0);
                // Every discovery that passes the subnet check points the link at the NIC it came
                // through.
                MyLink.LocalIp = nicIpAddress;
                deviceIpAddressInt = IPAddress.NetworkToHostOrder(deviceIpAddressInt);

                cNetNode myNode = null;

                if (Nodes.ContainsKey(nodeHandle)) { myNode = Nodes[nodeHandle]; }

                if (myNode != null && pmac != null)
                {
                    myNode.MACAddress = pmac;
                }

                var myNodeConnected = false;
                if (myNode != null)
                {
                    lock (myNode.SyncObject)
                    {
                        myNodeConnected = myNode.Connected;
                    }
                }

                // A known, disconnected node seen from the same host is reconnected, unless
                // another node already holds this link address; that case is treated as a
                // conflict.
                if (myNode != null && !myNodeConnected && myNode.HostName == localHostName)
                {
                    foreach (var pair in Nodes.Select(pair => pair.Value))
                    {
                        if (pair.DeviceHandle == myNode.DeviceHandle) continue;
                        if ((int)pair.LinkAddress != deviceIpAddressInt) continue;

                        LoggingProvider.Log(string.Format("EthernetDevDiscovery_NodeFoundEvent: Multiple devices discovered on NIC={0} with same IP={1}", nicIpAddress, deviceIpAddress));
                        DevicesDiscoveredWithSameIpAddress();
                        return;
                    }

                    myNode.LinkAddress = (uint)deviceIpAddressInt;
                    // int.Parse throws on a non-numeric port, and the empty catch below then ends
                    // the handler without any message.
                    CreateIpConnection(myNode, nicIpAddress, int.Parse(port));
                    GetHandleByLink(myNode.LinkAddress, true);
                    return;
                }

                if (myNode == null)
                {
                    // For an unknown handle, a node already using this link address counts as a
                    // conflict. Otherwise the node is created, connected and announced to
                    // DeviceDiscoveryMessageReceived subscribers.
                    if (Nodes.Any(existingNode => (int)existingNode.Value.LinkAddress == deviceIpAddressInt))
                    {
                        LoggingProvider.Log(string.Format("EthernetDevDiscovery_NodeFoundEvent - Multiple devices detected with same IP {0}", deviceIpAddress));
                        DevicesDiscoveredWithSameIpAddress();
                        return;
                    }

                    myNode = CreateNodeAndAddToCollection(nodeHandle, (uint) deviceIpAddressInt, version,
                        firmwareVersion, modelNumber, modelName, deviceName, LindexType, pmac);
                    if (myNode != null && pmac != null)
                    {
                        myNode.MACAddress = pmac;
                    }

                    CreateIpConnection(myNode, nicIpAddress, int.Parse(port));
                    CreateDeviceConnection(myNode);

                    DeviceDiscoveryMessageReceived?.Invoke(myNode, this);
                    // The host name is stored after the event is raised, and later discoveries
                    // compare it with the reporting host's name.
                    myNode.HostName = localHostName;
                }
                else if ((myNode.MACAddress != null) && (myNode.HostName != localHostName))
                {
                    // A known node with a MAC address that is reported by a different host gets
                    // its handle changed. A connected node reported by the same host is left
                    // alone.
                    LoggingProvider.Log("EthernetDevDiscovery_NodeFoundEvent: node.HostName=" + myNode.HostName + ", LocalHostName=" + localHostName + " - ChangeHandle");
                    ChangeHandle(nodeHandle, Nodes[nodeHandle].LinkAddress);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleared in finally, so returns inside the try and swallowed exceptions never
                // leave the handler locked out.
                _bInFoundEvent = false;
            }
        }

        /// <summary>
        /// <para>Retrieve link message</para>
        /// <para>aby     - message</para>
        /// <para>uLinkAddress - address of link device (previously - imei it is rather <see cref="uint"/> 32 bit address)</para>
        /// <para>RetCode - message infomration</para>
        /// </summary>
        public override int GetLinkMessage(out byte[] aby, out uint uLinkAddress, out uint uRxSeq)
        {
            // Without a link, this reports no message: a result of 0 and an empty array.
            if (MyLink != null)
            {
                return MyLink.GetMessage(out aby, out uLinkAddress, out uRxSeq);
            }
            else
            {
                aby = new byte[0];
                uLinkAddress = 0;
                uRxSeq = 0;
                return 0;
            }
        }
    }
}
