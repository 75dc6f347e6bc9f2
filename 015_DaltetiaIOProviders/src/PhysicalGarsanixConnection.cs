using Daltetia.Dbug;
using Daltetia.Data;
using Daltetia.GarsanixLib;
using Daltetia.PodConst;
using Daltetia.StackLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Main class for the connection between the laptop and device(s).
    /// </summary>
    [DebuggerDisplay("{DeviceDispInfo}")]
    internal sealed class PhysicalGarsanixConnection : IConnection, IGarsanixEndpoint, ITcpipConnection, IDisposable
    {
        #region Properties

        [DebuggerHidden]
        internal String DeviceDispInfo => DeviceInfo.ToString();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly cNetwork _network;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal GarsanixTrafficJournal Journal;

        /// <summary>
        /// Backing field for DeviceInfo.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DeviceInfo _deviceInfo;

        ///<summary>
        /// The index is a device handle (from device's net node).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<uint, DeviceConnectionInfo> _connections;

        /// <summary>
        /// Helper class for evaluating device handle from network and vice versa.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DeviceHandleProvider _devHandleProvider;

        #endregion Properties

        #region Events

        /// <summary>
        /// Both message events start with an empty handler, so Parse can raise them without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public event EventHandler<GarsanixBinaryMessageEventArgs> BlobMessageReceived = (b, d) => { };

        public event EventHandler<GarsanixScalarMessageEventArgs> ScalarMessageReceived = (b, d) => { };

        /// <summary>
        /// Describes the event that happens when the laptop has made a connection with the device.
        /// </summary>
        public event EventHandler DeviceConnected;

        /// <summary>
        /// Describes the event that happens when the laptop has been disconnected from the device.
        /// </summary>
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        #endregion Events

        /// <summary>
        /// Creates new instance of PhysicalGarsanixConnection.
        /// </summary>
        /// <param name="deviceInfo">The DeviceInfo instance.</param>
        /// <param name="network">The Network instance.</param>
        /// <param name="netNode">The NetNode instance.</param>
        internal PhysicalGarsanixConnection(DeviceInfo deviceInfo, cNetwork network, cNetNode netNode)
        {
            _network = network ?? throw new ArgumentNullException(nameof(network));
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            _devHandleProvider = new DeviceHandleProvider();
            // The link address is round-tripped through its string form. A value that is not a
            // valid IP address throws FormatException, and a null netNode throws before this.
            Address = IPAddress.Parse(netNode.LinkAddress.ToString());
            // The network port is a string and must parse as 0–65535, or the constructor throws.
            PortNo = ushort.Parse(network.Port);
            MacAddress = netNode.MACAddress?.ToString() ?? String.Empty;

            _network.DisconnectedViaTimeoutEventHandler += Network_DisconnectedViaTimeoutEventHandler;
            _connections = new Dictionary<uint, DeviceConnectionInfo>();
        }

        /// <summary>
        /// Gets the IP address of the device.
        /// </summary>
        public IPAddress Address { get; }

        /// <summary>
        /// Gets the port number that the device listens to.
        /// </summary>
        public ushort PortNo { get; }

        /// <summary>
        /// Gets the mac address of the device.
        /// </summary>
        public String MacAddress { get; }

        /// <summary>
        /// An event handler for when a timeout has occured to any of this connection's devices.
        /// </summary>
        private void Network_DisconnectedViaTimeoutEventHandler(object sender, PodConst.DisconnectDeviceEventArgs e)
        {
            // Timeouts for handles never registered through AddNewDeviceConnection are ignored.
            if (!_connections.TryGetValue((uint)e.DeviceHandle, out DeviceConnectionInfo connInfo))
            {
                return;
            }

            // Only the transition from connected raises the event, so repeated timeouts for one
            // device report a single disconnect.
            if (!connInfo.IsConnected)
            {
                return;
            }

            connInfo.IsConnected = false;

            // Timeouts carry a fixed reason text, whereas node changes pass on the reason the node
            // supplies.
            DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs("timed-out", (uint)e.DeviceHandle));
        }

        #region Public Methods

        /// <summary>
        /// Adds new net node into the net node collection.
        /// </summary>
        /// <param name="netNode">The NetNode instance.</param>
        public void AddNewDeviceConnection(cNetNode netNode)
        {
            // A duplicate handle is ignored. The first node is kept and its handler is subscribed
            // only once, which lets Dispose unsubscribe each node exactly once.
            if (_connections.ContainsKey(netNode.DeviceHandle))
            {
                return;
            }

            _connections.Add(netNode.DeviceHandle, new DeviceConnectionInfo
            {
                InterfaceNumber = netNode.InterfaceVersion,
                IsConnected = netNode.Connected,
                NetNode = netNode
            });

            // The handler is subscribed only after the entry exists, so NetNodeConnectedChanged
            // always finds it for this node.
            netNode.ConnectedChanged += NetNodeConnectedChanged;
        }

        /// <summary>
        /// An event handler for when net node is connected or disconnected.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">The event args.</param>
        private void NetNodeConnectedChanged(object sender, ConnectedChangedEventArgs args)
        {
            cNetNode netNode = (cNetNode)sender;

            if (!_connections.TryGetValue(netNode.DeviceHandle, out DeviceConnectionInfo connInfo))
            {
                return;
            }

            connInfo.IsConnected = netNode.Connected;
            // The stored node is replaced by the sender, and Dispose later unsubscribes from this
            // stored node.
            connInfo.NetNode = netNode;

            // Unlike the timeout path, this does not compare with the previous state, so every
            // notification raises an event, even a repeated one.
            if (netNode.Connected)
            {
                DeviceConnected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs(args.Reason, netNode.DeviceHandle));
            }
        }

        /// <summary>
        /// Sets a state in Garsanix network.
        /// </summary>
        /// <param name="objectId">The garsanix object (method) ID.</param>
        /// <param name="methodId">The garsanix method ID.</param>
        /// <param name="methodType">The garsanix method type. One of the X_Types.</param>
        /// <param name="layer">The garsanix destination layer.</param>
        /// <param name="value">The value to submit.</param>
        /// <param name="tag">Optional string that can be passed to the method call.</param>
        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, Int16 value, String tag)
        {
            // The type is cut to its low 16 bits before it becomes a DataTypes value, so 0x10003
            // is sent as type 3.
            ushort type = (ushort)methodType;
            DataTypes dataType = (DataTypes)type;

            var devHandle = _devHandleProvider.GetDeviceHandle(DeviceInfo.DeviceHandle);

            // The source is the object ID with its high byte forced to 0xff, and the destination
            // is the device handle ORed with the same ID. For example, objectId 0x12 gives source
            // 0xff000012. Any objectId bits that overlap the handle bits merge into the
            // destination.
            sMsg msg = new sMsg(0xff000000 | objectId,  /* source */
                                /* destination */ devHandle | objectId,
                                (ushort)methodId,
                                0,
                                layer,
                                eMethodCodes.NFC_SET_STATE,
                                dataType,
                                value,
                                0);

            msg.Tag = tag;

            _network.ConsumeMessage(msg);
        }

        /// <summary>
        /// Sets a state in Garsanix network.
        /// </summary>
        /// <param name="objectId">The garsanix object (method) ID.</param>
        /// <param name="methodId">The garsanix method ID.</param>
        /// <param name="methodType">The garsanix method type. One of the X_Types.</param>
        /// <param name="layer">The garsanix destination layer where the method is to be set.</param>
        /// <param name="value">The value to submit.</param>
        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, Int16 value)
        {
            // The default tag is an empty string, not null.
            SetState(objectId, methodId, methodType, layer, value, String.Empty);
        }

        /// <summary>
        /// Sets a state with blob in Garsanix network.
        /// </summary>
        /// <param name="objectId">The garsanix object (method) ID.</param>
        /// <param name="methodId">The garsanix method ID.</param>
        /// <param name="layer">The garsanix destination layer.</param>
        /// <param name="blob">The blob to submit.</param>
        public void SetState(uint objectId, uint methodId, ushort layer, Byte[] blob)
        {
            DataTypes dataType = DataTypes.OBJECT_NEW_TYPE;

            var devHandle = _devHandleProvider.GetDeviceHandle(DeviceInfo.DeviceHandle);

            sMsg msg = new sMsg(0xff000000 | objectId,  /* source */
                                /* destination */ devHandle | objectId,
                                (ushort)methodId,
                                0,
                                layer,
                                eMethodCodes.NFC_SET_STATE,
                                dataType,
                                (short)blob.Length, blob.Length);
            msg.Data = blob;

            _network.ConsumeMessage(msg);
        }

        /// <summary>
        /// Fetches a state from the Garsanix network.
        /// </summary>
        /// <param name="objectId">The garsanix object (method) ID.</param>
        /// <param name="methodId">The garsanix method ID.</param>
        /// <param name="methodType">The garsanix method type. One of the X_Types.</param>
        /// <param name="layer">The garsanix destination layer.</param>
        public void FetchState(uint objectId, uint methodId, uint methodType, ushort layer)
        {
            ushort type = (ushort)methodType;
            DataTypes dataType = (DataTypes)type;

            var devHandle = _devHandleProvider.GetDeviceHandle(DeviceInfo.DeviceHandle);

            // This uses the same source and destination as SetState, written in the other operand
            // order, which gives the same result. No value or tag is sent with a fetch.
            sMsg msg = new sMsg(objectId | 0xff000000, /* destination */ objectId | devHandle,
                                (ushort)methodId, 0, layer, eMethodCodes.NFC_FETCH_STATE, dataType);

            _network.ConsumeMessage(msg);
        }

        public void Plant(ObjectMethodAssignment assignment) => new PlantMethodsAssignmentExecutor(this).Plant(assignment);

        public void Plant(IPeriodicAssignment assignment) => new PlantMethodsAssignmentExecutor(this).Plant(assignment);

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Parse network data to object data.
        /// </summary>
        /// <param name="subMsg">The sub element message.</param>
        internal void Parse(sMsg subMsg)
        {
            // The object number is recovered from the destination, which reverses the
            // handle-plus-object composition used when sending.
            var objNo = _devHandleProvider.GetObjectNumber(subMsg.Destination);
            var methodNo = subMsg.Mindex;

            /* it's a blob message when Garsanix type is 63 */
            if (subMsg.GarsanixType == DataTypes.OBJECT_NEW_TYPE)
            {
                GarsanixBinaryMessageEventArgs garsanixBlobMessage = new GarsanixBinaryMessageEventArgs
                {
                    MethodNumber = methodNo,
                    ObjectNumber = objNo,
                    NumBytes = (Int16)subMsg.Data.Length,
                    Payload = subMsg.Data,
                    LayerNumber = (ushort)subMsg.Layer
                };

                BlobMessageReceived(this, garsanixBlobMessage);
            }
            else
            {
                /* not blob */
                GarsanixScalarMessageEventArgs garsanixScalarMessage = new GarsanixScalarMessageEventArgs
                {
                    MethodNumber = methodNo,
                    ObjectNumber = objNo,
                    TypeId = (uint)subMsg.DataType,
                    Payload = subMsg.Parameter,
                    LayerNumber = (ushort)subMsg.Layer
                };

                ScalarMessageReceived(this, garsanixScalarMessage);
            }
        }

        #endregion Internal Methods

        #region IDisposable Methods

        /// <summary>
        /// Perform application-defined tasks associated with freeing,
        /// releasing, or resetting allocated resources. Unsubscribe
        /// the event handler for data change of net node.
        /// </summary>
        public void Dispose()
        {
            if (_network != null)
            {
                _network.DisconnectedViaTimeoutEventHandler -= Network_DisconnectedViaTimeoutEventHandler;
            }

            // This only detaches handlers. The connection table and event subscribers are left as
            // they are.
            foreach (KeyValuePair<uint, DeviceConnectionInfo> pair in _connections)
            {
                pair.Value.NetNode.ConnectedChanged -= NetNodeConnectedChanged;
            }
        }

        /// <summary>
        /// Gets the device info object.
        /// </summary>
        public IDeviceInfo DeviceInfo => _deviceInfo;

        /// <summary>
        /// Gets the Network instance.
        /// </summary>
        public cNetwork Network => _network;

        #endregion IDisposable Methods
    }
}
