/*
 * Keeps a thread-safe table of discovered network nodes keyed by device handle, and routes
 * messages between those nodes and a link that derived classes supply. Nodes raise send events
 * into a blocking queue. A background consumer, started in the constructor, sends each queued
 * message to the node's link address or to the link broadcast address. GetMessage parses incoming
 * link messages and hands them to CheckConnection, which connects nodes on echo replies and fills
 * node properties from device replies. Timers drive continuous discovery, a round-robin node poll,
 * heartbeats and derived jobs, while AdvanceConnectionTimes disconnects nodes whose connection
 * time has run out.
 */
using Daltetia.GarsanixLib;
using Daltetia.PodConst;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Derived classes supply the link through Link and override the virtual hooks; the base
    /// versions do nothing or return fixed values, such as a null Link, Progress 100 and
    /// GetLinkMessage returning 0.
    /// </summary>
    public abstract class cNetwork : IDisposable
    {
        #region private members
               
        /// <summary>
        /// Keyed by device handle. Most loops work on a ToList snapshot of Values, so entries that
        /// other threads add or remove during a loop do not affect that loop.
        /// </summary>
        protected ConcurrentDictionary<uint, cNetNode> Nodes { get; set; }
        /// <summary>
        /// Raised by OnNetNodeAddEvent on the caller's thread, before the round-robin queue is
        /// rebuilt.
        /// </summary>
        public event EventHandler<DictionaryAddEventArgs> NetNodeAddedEventHandler;
        /// <summary>
        /// Consulted by ChangeHandle: a true return accepts a candidate handle even though it is
        /// already a key in Nodes.
        /// </summary>
        public event UniqueDeviceHandleCheckEventHandler UniqueDeviceHandleCheckEvent;
        public event DevicesDiscoveredOnDifferentSubnetEventHandler DeviceDiscoveredOnDifferentSubnetEvent;
        public event DevicesDiscoveredWithSameIPAddressEventHandler DevicesDiscoveredWithSameIPAddressEvent;
        /// <summary>
        /// Raised by AdvanceConnectionTimes with the timed-out node's handle cast to int.
        /// </summary>
        public event EventHandler<DisconnectDeviceEventArgs> DisconnectedViaTimeoutEventHandler;

        /// <summary>
        /// The queue is emptied and refilled from a fresh snapshot of Nodes, so the round-robin
        /// poll starts over and includes the new node; without the refill the new node would wait
        /// until the queue next ran empty.
        /// </summary>
        private void OnNetNodeAddEvent(cNetNode node)
        {
            NetNodeAddedEventHandler?.Invoke(this, new DictionaryAddEventArgs() { Node = node });

            while (_netNodeQueue.TryDequeue(out _))
            {
                // consume / empty the queue
            }
            Nodes.Values.ToList().ForEach(n => _netNodeQueue.Enqueue(n));
        }

        #endregion


        #region Protected Members

        /// <summary>
        /// Band info values are 20 apart, from 29 to 169. Route values are 25 apart starting at
        /// 185, and each amplitude value is its route value plus 5, e.g. AO_ROUTE_3 is 235 and
        /// AO_AMP_3 is 240.
        /// </summary>
        public enum GarsanixObjectsNgin
        {
            // node methods supporting network discovery
            AO_BANDINFO_A = 29,     // band info outobj for band/channel assignment android
            AO_BANDINFO_B = 49,     // band info outobj for band/channel assignment android
            AO_BANDINFO_C = 69,     // band info outobj for band/channel assignment android
            AO_BANDINFO_D = 89,     // band info outobj for band/channel assignment android
            AO_BANDINFO_E = 109,    // band info outobj for band/channel assignment android
            AO_BANDINFO_F = 129,    // band info outobj for band/channel assignment android
            AO_BANDINFO_G = 149,    // band info outobj for band/channel assignment android
            AO_BANDINFO_H = 169,    // band info outobj for band/channel assignment android

            AO_ROUTE_1 = 185,       // route outobject for band/channel 1
            AO_AMP_1 = 190,      // amplitude routing outobject for band/channel 1
            AO_ROUTE_2 = 210,       // route outobject for band/channel 2
            AO_AMP_2 = 215,      // amplitude routing outobject for band/channel 2
            AO_ROUTE_3 = 235,       // route outobject for band/channel 3
            AO_AMP_3 = 240,      // amplitude routing outobject for band/channel 3
            AO_ROUTE_4 = 260,       // route outobject for band/channel 4
            AO_AMP_4 = 265,      // amplitude routing outobject for band/channel 4
            AO_ROUTE_5 = 285,       // route outobject for band/channel 5
            AO_AMP_5 = 290,      // amplitude routing outobject for band/channel 5
            AO_ROUTE_6 = 310,       // route outobject for band/channel 6
            AO_AMP_6 = 315,      // amplitude routing outobject for band/channel 6
            AO_ROUTE_7 = 335,       // route outobject for band/channel 7
            AO_AMP_7 = 340,      // amplitude routing outobject for band/channel 7
            AO_ROUTE_8 = 360,       // route outobject for band/channel 8
            AO_AMP_8 = 365,      // amplitude routing outobject for band/channel 8
        };

        #endregion

        /// <summary>
        /// Host program file version, read only in ExtractDeviceInfo to build a version number that
        /// can be compared.
        /// </summary>
        private readonly FileVersionInfo _fvi;
        /// <summary>
        /// Static, so it is shared by every network instance and, once set, stays set for the life
        /// of the process.
        /// </summary>
        private static bool _podWareOldWarningDisplayed;
        public const int MESSAGE_PUMP_RATE = 40;
        /// <summary>
        /// Period passed to both timers and to tmrNodeScan.Start whenever EnableScan is set true.
        /// </summary>
        public const int nNETNODE_SCAN_PERIOD = 170;       // scan rate (170 msec)

        /// <summary>
        /// Set at the start of a scan tick and cleared at its end; a tick that finds it set skips
        /// the polling work.
        /// </summary>
        private bool bInTimerTick = false;                   // prevents re-entrant threadded timer calls
        protected bool bDiscoveringDevices;                   // scanning the net for devices

        /// <summary>
        /// Used in ChangeHandle as the number of random attempts allowed before the candidate
        /// ceiling is recomputed.
        /// </summary>
        const int CONT_DISCOVERY_TIME = 1000;
        /// <summary>
        /// Counts down the non-busy scan ticks until the next ContinuousDiscovery. It starts at 0,
        /// so the first non-busy tick runs discovery at once; after that it is reset to 5.
        /// </summary>
        private int nCdTimer;
        protected bool bEnableScan;                          // enable device scanning (poll for connected messages)
        /// <summary>
        /// Holds the round-robin order for the per-tick node poll; it is refilled from Nodes
        /// whenever it runs empty or a node is added.
        /// </summary>
        private readonly ConcurrentQueue<cNetNode> _netNodeQueue;
        readonly IBytesToMsgDecoderProvider _messageParser;
        readonly MsgToBytesProvider _msgToBytes;
        /// <summary>
        /// Cap on the number of derived jobs per tick that TmrNodeScan_Elapsed counts before the
        /// remaining nodes are told not to send.
        /// </summary>
        const int nNETNODE_MAX_SERVICES = 4;
        /// <summary>
        /// Each caller path has its own provider instance, and ConsumesMsgQ creates another, so the
        /// background consumer shares none of them with the other threads.
        /// </summary>
        readonly DeviceHandleProvider _tryConsumeMessageDevHandleProvider;
        readonly DeviceHandleProvider _getMessageDevHandleProvider;
        readonly DeviceHandleProvider _checkConnectionDevHandleProvider;
        /// <summary>
        /// FIFO queue of outgoing messages, filled by ConsumeMessage and drained only by
        /// ConsumesMsgQ.
        /// </summary>
        readonly BlockingCollection<sMsg> _sMsgQ;
        /// <summary>
        /// Cancelling its token makes the consumer's GetConsumingEnumerable throw
        /// OperationCanceledException, which ends the send loop.
        /// </summary>
        readonly CancellationTokenSource _sMsgQStopper;
        readonly AlarmLevelConverter _alarmLevelConverter;
        public bool FixHandles { get; set; } = true;

        #region CTOR's

        /// <summary>
        /// The consumer task is started last, after the queue, Nodes and the encoders it reads have
        /// been assigned. It runs on a thread-pool thread until the stopper token is cancelled.
        /// </summary>
        protected cNetwork(FileVersionInfo fvi)
        {
            _sMsgQ = new BlockingCollection<sMsg>();
            _sMsgQStopper = new CancellationTokenSource();
            _alarmLevelConverter = new AlarmLevelConverter();

            Nodes = new ConcurrentDictionary<uint, cNetNode>();
            _netNodeQueue = new ConcurrentQueue<cNetNode>();
            IsOnline = false;
            _fvi = fvi;

            _messageParser = new SmsgBytesToMsgDecoderProvider_2();
            _msgToBytes = new MsgToBytesProvider();
            _tryConsumeMessageDevHandleProvider = new DeviceHandleProvider();
            _getMessageDevHandleProvider = new DeviceHandleProvider();
            _checkConnectionDevHandleProvider = new DeviceHandleProvider();

            Task.Run(ConsumesMsgQ);
        }

        /// <summary>
        /// Hooks the OIP scan handler and starts polling; setting EnableScan to true then calls
        /// Start again with the same period.
        /// </summary>
        protected void InitNetworkOipNodeScanner()
        {
            tmrNodeScan.Tick += TmrNodeScanNetworkOip_Elapsed;
            tmrNodeScan.Start(nNETNODE_SCAN_PERIOD);
            EnableScan = true;      // enable device polling
        }

        /// <summary>
        /// Each tick walks a snapshot of Nodes and sends a heartbeat to a node only while a link
        /// exists and is not busy. A node skipped because the link was busy gets no retry until the
        /// next tick.
        /// </summary>
        protected void InitNetworkOipHeartbeatTimer(int heartbeatInterval)
        {
            tmrHeartBeat.Tick += (s, e) =>
            {
                foreach (cNetNode node in Nodes.Values.ToList())
                {
                    if (Link != null)
                    {
                        if (!Link.TransmitBusy)
                        {
                            SendHeartbeat(node);
                        }
                    }
                    ;
                }
            };

            tmrHeartBeat.Start(nNETNODE_SCAN_PERIOD);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Copied into each new node's ConnectionTime by CreateNodeAndAddToCollection; the base
        /// value is 0.
        /// </summary>
        public virtual uint ConnectionTimePeriod => 0;
        public virtual bool DiscoveringDevices { get => bDiscoveringDevices; set => bDiscoveringDevices = value; }
        /// <summary>
        /// The setter also starts or stops tmrNodeScan, so writing bEnableScan directly would leave
        /// the timer's state unchanged.
        /// </summary>
        public bool EnableScan
        {
            get => bEnableScan;
            set
            {
                bEnableScan = value;

                if (value)
                {
                    tmrNodeScan.Start(nNETNODE_SCAN_PERIOD);
                }
                else
                {
                    tmrNodeScan.Stop();
                }
            }
        }
        public bool FoundDevices { get; set; }
        public bool IgnoreNullHandles { get; set; }
        public bool IgnorePasswords { get; set; }
        public bool IsOnline { get; set; }
        public virtual uint KeepAliveTimePeriod => 0;
        public virtual ILink Linkref => default;
        public string LocalHostName { get => localhostname; set => localhostname = value; }
        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot they can change without
        /// touching Nodes.
        /// </summary>
        public List<cNetNode> NetNodes => GetNodes();
        public int NetNumber { get; set; }
        public string NetworkName { get => networkname; set => networkname = value; }
        public virtual bool PeekBytes { get; set; }
        public virtual string Port { get => ""; set { } }
        /// <summary>
        /// AdvanceConnectionTimes skips its work while this is between 1 and 99; the base value of
        /// 100 lets it run.
        /// </summary>
        public virtual int Progress => 100;
        public virtual int Rate { get => 0; set { } }
        /// <summary>
        /// Null in the base class; the scan and heartbeat handlers return or skip sending while it
        /// is null.
        /// </summary>
        protected virtual ILink Link => null;
        public virtual bool SupportsTransactions => false;

        #endregion

        #region Public Methods

        /// <summary>
        /// On each tick, discovery runs on every fifth tick when the link is not busy, which at 170
        /// ms per tick is at most once every 850 ms. Then Nodes.Count nodes are taken from the
        /// round-robin queue, and each one starts its property request timer. For nodes A, B, C
        /// with the queue at [B, C], the loop takes B and C, refills the queue to [A, B, C] and
        /// takes A, so each node is polled once per tick in a rotating order.
        /// </summary>
        private void TmrNodeScanNetworkOip_Elapsed(object sender, EventArgs e)
        {
            if (Link == null)
                return;

            if (!bInTimerTick)
            {
                bInTimerTick = true;

                if (!Link.TransmitBusy)
                {
                    // Pre-decrement: from 0 the counter goes to -1, which passes the test, so
                    // discovery runs on the first non-busy tick.
                    if (--nCdTimer <= 0)
                    {
                        ContinuousDiscovery();
                        nCdTimer = 5;
                    }
                }

                if (Nodes.Count > 0)
                {
                    try
                    {
                        for (int i = 0; i < Nodes.Count; i++)
                        {
                            // The queue is refilled only when empty, so a queue partly used by the
                            // previous tick carries on where it stopped.
                            if (_netNodeQueue.IsEmpty)
                            {
                                Nodes.Values.ToList().ForEach(n => _netNodeQueue.Enqueue(n));
                            }

                            // The queue is still empty only if Nodes emptied between the count
                            // check and the snapshot; that iteration is then skipped.
                            if (_netNodeQueue.IsEmpty)
                                continue;

                            _netNodeQueue.TryDequeue(out var nextnode);
                            nextnode.StartPropertyRequesetTimer();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception ends the remaining node iterations of this tick and is
                        // logged; the next tick carries on with the queue as it was left.
                        LoggingProvider.Log(ex.ToString());
                    }
                }
            }

            bInTimerTick = false;
        }

        /// <summary>
        /// The base does nothing; the heartbeat tick calls this once per node.
        /// </summary>
        protected virtual void SendHeartbeat(cNetNode node)
        {
        }

        /// <summary>
        /// Works on a ToList snapshot, so ChangeDeviceConnection and event handlers may change
        /// Nodes without breaking the loop. A node whose AdvanceConnectionTime returns true is
        /// logged, marked disconnected through ChangeDeviceConnection (which also informs the link)
        /// and reported through DisconnectedViaTimeoutEventHandler; it stays in Nodes here.
        /// </summary>
        public void AdvanceConnectionTimes()
        {
            try
            {
                // Progress values of 0 and 100 both pass; only a value from 1 to 99 returns early.
                if (Progress > 0 && Progress <= 99)
                    return;

                var nodesList = Nodes.ToList();

                foreach (var keyValue in nodesList)
                {
                    var node = keyValue.Value;

                    if (!node.AdvanceConnectionTime())
                        continue;

                    LoggingProvider.Log($"cNetwork.AdvanceConnectionTimes: Timed out: deviceName='{node.DeviceNameFull}', IP={node.IPAddressAsString}");

                    ChangeDeviceConnection(node, false, "node removal / time-out");

                    DisconnectedViaTimeoutEventHandler?.Invoke(this, new DisconnectDeviceEventArgs((int)node.DeviceHandle));
                }
            }
            catch (Exception ex)
            {
                // One failing node ends the pass for all nodes after it; the exception is logged
                // and not rethrown.
                LoggingProvider.Log(ex);
            }
        }

        /// <summary>
        /// Runs on the task started by the constructor and blocks in GetConsumingEnumerable until a
        /// message arrives, so messages are sent in the order ConsumeMessage added them. It uses
        /// its own DeviceHandleProvider, separate from those used on other threads.
        /// </summary>
        private void ConsumesMsgQ()
        {
            var handleProvider = new DeviceHandleProvider();
            foreach (var msg in _sMsgQ.GetConsumingEnumerable(_sMsgQStopper.Token))
            {
                if (!string.IsNullOrWhiteSpace(msg.Tag))
                {
                    Console.WriteLine($"cNetwork.ConsumesMsgQ: {msg.Tag}\r\n");
                }

                // A destination handle equal to 0x7FFF0000 goes to the link broadcast address
                // unless the source maps to that same handle. Any other handle is looked up in
                // Nodes, and a handle not found there drops the message without logging.
                uint deviceHandle = handleProvider.GetDeviceHandle(msg.Destination);
                // A broadcast is dropped while no link exists.
                if (deviceHandle == 0x7FFF0000u
                    && handleProvider.GetDeviceHandle(msg.Source) != deviceHandle)
                {
                    msg.DeliveryService = DeliveryServices.DSVC_QUICK;         // force to QUICK for legacy devices
                    // Link is read once into a local, so the null check and the send use the same
                    // value.
                    var link = Link;
                    if (link != null)
                        SendToLink(msg, link.LinkBroadcastAddress);
                }
                else if (Nodes.TryGetValue(deviceHandle, out var node))
                {
                    // A node removed before this lookup is simply skipped.
                    SendToLink(msg, node.LinkAddress);
                }
            }
        }

        /// <summary>Places the message to the thread-safe queue used for sening the message received to
        /// the device on network specified in the message's destination field.</summary>
        /// <param name="msg"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ConsumeMessage(sMsg msg)
        {
            // Only enqueues: the send happens later on the consumer thread, so the caller never
            // learns whether a node was found. The Synchronized attribute makes callers on this
            // instance take turns under its lock.
            _sMsgQ.Add(msg);
        }

        /// <summary>
        /// Sends on the caller's thread instead of through the queue. Returns true only when the
        /// destination handle is in Nodes; a broadcast is sent but still returns false, and an
        /// unknown handle sends nothing and returns false.
        /// </summary>
        public bool TryConsumeMessage(sMsg msg)
        {
            uint devHandle = _tryConsumeMessageDevHandleProvider.GetDeviceHandle(msg.Destination);
            if (devHandle == 0x7FFF0000u
                && _tryConsumeMessageDevHandleProvider.GetDeviceHandle(msg.Source) != devHandle)
            {
                msg.DeliveryService = DeliveryServices.DSVC_QUICK;      // force to QUICK for legacy devices
                SendToLink(msg, Link.LinkBroadcastAddress);
                return false;
            }
            
            if (Nodes.ContainsKey(devHandle))
            {
                var node = Nodes[devHandle];
                SendToLink(msg, node.LinkAddress);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false without sending when the handle is unknown; otherwise the overload below
        /// is called, which does nothing in the base class.
        /// </summary>
        public bool SendTransactionMarker(uint uDeviceHandle, bool start)
        {
            if (Nodes.ContainsKey(uDeviceHandle))
            {
                var node = Nodes[uDeviceHandle];

                SendTransactionMarker(node, start);

                return true;
            }

            return false;
        }

        public virtual void SendTransactionMarker(cNetNode node, bool start) { }

        public bool ContainsDeviceHandle(uint deviceHandle)
        {
            return Nodes.ContainsKey(deviceHandle);
        }

        /// <summary>
        /// Drains GetMessage until it returns 0. FoundDevices becomes true only if some message was
        /// accepted while DiscoveringDevices was true. A message whose source maps to handle
        /// 0xFF000000 also yields 0 and so ends the drain, even when more messages are waiting.
        /// With the base GetLinkMessage the loop ends at once and false is returned.
        /// </summary>
        public bool DiscoverDevices()
        {
            FoundDevices = false;

            while (GetMessage(out _) != 0)
            {
            }

            return FoundDevices;
        }

        public void Dispose()
        {
            // Calls the virtual overload with true, so a derived override of Dispose(bool) takes
            // part in cleanup.
            Dispose(true);
        }

        /// <summary>
        /// Returns null for an unknown handle; GetDeviceName and GetFullDeviceName turn that into
        /// an empty string.
        /// </summary>
        public cNetNode FindNode(uint uDestHandle)
        {
            if (Nodes.ContainsKey(uDestHandle))
            {
                return Nodes[uDestHandle];
            }
            return null;
        }

        public string GetDeviceName(uint uDestHandle)
        {
            cNetNode node = FindNode(uDestHandle);
            if (node != null)
            {
                return node.DeviceName;
            }
            return "";
        }

        public string GetFullDeviceName(uint uDestHandle)
        {
            cNetNode node = FindNode(uDestHandle);
            if (node != null)
            {
                return node.DeviceNameFull;
            }
            return "";
        }

        /// <summary>
        /// Contract used by GetMessage: a return of 1 means aby holds one encoded message received
        /// from uLinkAddress. The base returns 0, meaning nothing is waiting.
        /// </summary>
        public virtual int GetLinkMessage(out byte[] aby, out uint uLinkAddress, out uint uRxSeq)
        {
            aby = null;
            uLinkAddress = 0;
            uRxSeq = 0;
            return 0;
        }

        /// <summary>
        /// Only a return code of 1 is parsed; any other nonzero value is passed back unchanged with
        /// an empty msg. A parsed message whose source maps to 0xFF000000 turns the result into 0.
        /// Any other parsed message sets FoundDevices during discovery and goes to CheckConnection
        /// with the sender's link address.
        /// </summary>
        public virtual int GetMessage(out sMsg msg)
        {
            msg = new sMsg();
            var rc = GetLinkMessage(out byte[] aby, out uint uLinkAddress, out _);

            if (rc == 1)
            {
                msg = _messageParser.Parse(aby);
                if (_getMessageDevHandleProvider.GetDeviceHandle(msg.Source) == 0xFF000000u)
                {
                    rc = 0;
                }
                else
                {
                    if (DiscoveringDevices)
                    {
                        FoundDevices = true;
                    }
                    CheckConnection(msg, uLinkAddress);
                }
            }

            return rc;
        }

        /// <summary>
        /// The base never has a byte to peek and always reports false.
        /// </summary>
        public virtual bool GetPeekByte(out byte aby)
        {
            aby = 0;
            return false;
        }

        /// <summary>
        /// Detaches each node's send event before clearing Nodes, so a node still held elsewhere no
        /// longer feeds the outgoing queue. No removal event is raised.
        /// </summary>
        public virtual void GoOffline()
        {
            IsOnline = false;

            var nodes = NetNodes;
            foreach (var node in nodes)
            {
                SendMsgEventDetach(node);
            }

            Nodes.Clear();

            return;
        }

        public virtual bool GoOnline()
        {
            return false;
        }

        /// <summary>
        /// Clears Nodes before StartLink, so nodes from an earlier run are forgotten before the
        /// link restarts.
        /// </summary>
        public void InitDiscovery()
        {
            Nodes.Clear();
            StartLink();
        }

        public virtual void StartLink() { }

        /// <summary>
        /// Finds the node by a linear search on link address; an unknown address is only logged.
        /// </summary>
        protected void ChangeDeviceConnection(uint uLinkAddress, bool connected, string reason)
        {
            cNetNode node = FindNodeFromLinkAddress(uLinkAddress);
            if (node != null)
            {
                ChangeDeviceConnection(node, connected, reason);
            }
            else
            {
                LoggingProvider.Log("cNetwork.ChangeDeviceConnection: Node not found!");
            }
        }

        /// <summary>
        /// Reads Connected under the node's lock. Only a connect on a node not yet connected sets
        /// TimingConnection and runs CreateDeviceConnection. Every other case (a disconnect, or a
        /// connect on a connected node) only sets the state with a prefixed reason and then informs
        /// the link outside the lock. A null node returns at once.
        /// </summary>
        public void ChangeDeviceConnection(cNetNode node, bool connect, string reason)
        {
            if (node == null)
            {
                return;
            }

            var connected = false;
            lock (node.SyncObject)
            {
                connected = node.Connected;
            }

            if (connect && !connected)
            {
                lock (node.SyncObject)
                {
                    // this connects the device in tee device manager
                    node.TimingConnection = true;
                    // Runs inside the lock and before the state change, so an override sees the
                    // node still unconnected.
                    CreateDeviceConnection(node);
                    node.ChangeConnectedState(true, reason);
                }
            }
            else
            {
                lock (node.SyncObject)
                {
                    var reasons = connect ? "connected" : "disconnected";
                    // The prefix is joined with no separator: a disconnect with reason "node
                    // removal / time-out" records "disconnectednode removal / time-out".
                    node.ChangeConnectedState(connect, reasons + reason);
                }
                // Called outside the lock; with no link, the node's state still changes.
                Link?.ChangeDeviceConnection(node.LinkAddress, connect);
            }
        }

        /// <summary>
        /// Picks a random handle that is not in Nodes, or that UniqueDeviceHandleCheckEvent
        /// accepts. It sends that handle to object 1 of oldHandle through a temporary node
        /// registered under oldHandle, then removes that node and returns the new handle. Nothing
        /// is added to Nodes under the new handle here.
        /// </summary>
        protected uint ChangeHandle(uint oldHandle, uint linkAddress)
        {
            LoggingProvider.Log(string.Format("cNetwork.ChangeHandle: oldHandle={0}, linkAddress={1}", oldHandle, linkAddress));

            uint newHandle;
            const uint k_uNetNodeHandleMax = 0x00ff0000;   // maximum bits assigned
            const uint k_uNetNodeHandleMin = 0x00800000;   // minimum bits assigned

            uint uAddrCeiling = k_uNetNodeHandleMax;
            int nLoopCounter = 0;

            Random rand = new Random();
            var _devHandleProvider = new DeviceHandleProvider();

            do
            {
                // rand.Next excludes its upper bound, so the +1 makes the ceiling itself
                // reachable: raw candidates run from 0x00800000 to 0x00FF0000 inclusive before
                // GetDeviceHandle maps them.
                newHandle = _devHandleProvider.GetDeviceHandle((uint)(rand.Next((int)k_uNetNodeHandleMin, (int)uAddrCeiling + 1)));

                // After more than 1000 tries the ceiling is recomputed from GetDeviceAddress and
                // the counter restarts; the loop has no exit other than an accepted candidate.
                if (nLoopCounter++ > CONT_DISCOVERY_TIME)
                {
                    uAddrCeiling = _devHandleProvider.GetDeviceAddress(0x7EFF0000u);      // narrow the search
                    nLoopCounter = 0;
                }

            } while (Nodes.ContainsKey(newHandle) && (!UniqueDeviceHandleCheckEvent.Invoke(this, newHandle)));

            // Parameter 4 matches the four-byte blob placed in Data below.
            var handle_msg = new sMsg(0)
            {
                Source = 0xFF000001u,                                   // we're sending
                Destination = 1 | oldHandle,                            // LSB is object number
                DeliveryService = DeliveryServices.DSVC_GUARANTEED,     // guaranteed
                Mindex = 0,                                             // n/a
                DataType = DataTypes.DECLARED_BUFFER,                   // device info string
                MethodCode = eMethodCodes.METHOD_SEND,
                Voice = 0,
                Layer = 0,
                Parameter = 4          // sizeof(uint)  
            };

            var buff = new BlobProvder();

            // The payload is the new handle itself.
            handle_msg.Data = buff.BlobFromInt32(newHandle);


            // A temporary node is registered under oldHandle while the handle message is sent to
            // its link address. It is then removed again below.
            cNetNode newNode = new cNetNode(oldHandle, linkAddress);
            // Attached first, so the temporary node's own sends reach the outgoing queue while it
            // is registered.
            SendMsgEventAttach(newNode);

            // Any node already under oldHandle is replaced by the temporary one.
            if (Nodes.ContainsKey(oldHandle))
            {
                Nodes.TryRemove(oldHandle, out _);
            }

            Nodes.TryAdd(oldHandle, newNode);
            // Raising the add event also rebuilds the round-robin queue from Nodes, temporary node
            // included.
            OnNetNodeAddEvent(newNode);
            // The message is sent here directly, before the removal below.
            SendToLink(handle_msg, newNode.LinkAddress);

            // The node is looked up again instead of reusing newNode, so whatever sits under
            // oldHandle at this point is detached and removed.
            if (Nodes.ContainsKey(oldHandle))
            {
                var node = Nodes[oldHandle];
                SendMsgEventDetach(node);
                Nodes.TryRemove(oldHandle, out _);
            }

            LoggingProvider.Log(string.Format("cNetwork.ChangeHandle: newHandle={0}", newHandle));

            return newHandle;
        }

        /// <summary>
        /// Handles only METHOD_SEND messages whose destination or source object number is 1.
        /// &amp;&amp; binds tighter than ||, so the test returns when the method differs or when
        /// neither object number is 1. Mindex selects which node property the reply fills, keyed by
        /// the source device handle; the setters ignore unknown handles.
        /// </summary>
        protected void CheckConnection(sMsg msg, uint uLinkAddress)
        {
            if (msg.MethodCode != eMethodCodes.METHOD_SEND || _checkConnectionDevHandleProvider.GetObjectNumber(msg.Destination) != 1 && _checkConnectionDevHandleProvider.GetObjectNumber(msg.Source) != 1)
            {
                return;
            }

            switch ((eDomMethods)msg.Mindex)
            {
                case eDomMethods.NET_ECHO:
                    if (msg.GarsanixType == DataTypes.DECLARED_BUFFER)
                    {
                        // A buffer starting with the bytes '$', 'O', 'I', 'P' is not treated as an
                        // echo reply; the Parameter check keeps the four index reads within the
                        // declared length.
                        if (msg.Parameter >= 4 && msg.Data[0] == '$' && msg.Data[1] == 'O' && msg.Data[2] == 'I' && msg.Data[3] == 'P')
                        {
                            if (Debugger.IsAttached)
                                Debugger.Break(); // may be an "OIP" string from the base unit servicing network discovery
                            break;
                        }

                        // Any other echo reply connects the node found by link address, if it is
                        // not yet connected; the sender's handle is not used here.
                        var fromNode = FindNodeFromLinkAddress(uLinkAddress);
                        if (fromNode != null)
                        {
                            var connected = false;
                            lock (fromNode.SyncObject)
                            {
                                connected = fromNode.Connected;
                            }
                            if (!connected)
                            {
                                ChangeDeviceConnection(fromNode, true, Properties.Resources.String23);
                            }
                        }
                    }
                    break;
                case eDomMethods.GET_DEVICE_TYPE:
                    if (msg.GarsanixType == DataTypes.DECLARED_BUFFER)
                    {
                        ExtractDeviceInfo(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Data);
                    }
                    break;
                case eDomMethods.GET_DEVICE_NAME:
                    if (msg.GarsanixType == DataTypes.DECLARED_BUFFER)
                    {
                        SetNodeDeviceName(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Data);
                    }
                    break;
                case eDomMethods.GET_MODEL_NAME:
                    if (msg.GarsanixType == DataTypes.DECLARED_BUFFER)
                    {
                        SetNodeModelName(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Data);
                    }
                    break;
                case eDomMethods.GET_VERSION:
                    // Version replies carry their value in Parameter as UINT16, not in Data.
                    if (msg.GarsanixType == DataTypes.UINT16)
                    {
                        SetNodeVersion(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Parameter);
                    }
                    break;
                case eDomMethods.GET_HARDWARE_VERSION:
                    if (msg.GarsanixType == DataTypes.UINT16)
                    {
                        SetNodeHardwareVersion(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Parameter);
                    }
                    break;
                case eDomMethods.GET_CONFIGURATION_NAME:
                    if (msg.GarsanixType == DataTypes.DECLARED_BUFFER)
                    {
                        SetNodeConfigName(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Data);
                    }
                    break;
                case eDomMethods.GET_UID:
                    if (msg.GarsanixType == DataTypes.DECLARED_BUFFER)
                    {
                        SetNodeUiData(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), msg.Data);
                    }
                    break;
                case eDomMethods.AO_HOP_ROLE_1:
                    if (msg.GarsanixType == DataTypes.UINT16)
                    {
                        SetNodeHopRole(_checkConnectionDevHandleProvider.GetDeviceHandle(msg.Source), (ushort)msg.Parameter);
                    }
                    break;
                // These objects are accepted but change nothing here.
                case eDomMethods.AO_POWER_OUT:
                    break;
                case eDomMethods.AO_FIRMATTENUATION_OUT:
                    break;
                case eDomMethods.AO_COMPRESSION_OUT:
                    break;
                case eDomMethods.AO_FLEX_PORT0_RAT:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called on every fifth non-busy scan tick; the base does nothing.
        /// </summary>
        protected virtual void ContinuousDiscovery() { }

        protected virtual void CreateDeviceConnection(cNetNode node) { }

        /// <summary>
        /// Returns whether the node had work. The scan tick counts true returns to cap sends, and
        /// dontSendAnything is true once the link is busy or the cap has been passed.
        /// </summary>
        protected virtual bool DerivedNetJobs(cNetNode node, bool dontSendAnything)
        {
            return false;
        }

        /// <summary>
        /// Each timer is disposed and set to null, so a second call skips it; node send events are
        /// detached, but Nodes keeps its entries.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (tmrNodeScan != null)
            {
                tmrNodeScan.Tick -= TmrNodeScan_Elapsed;
                tmrNodeScan.Dispose();
                tmrNodeScan = null;
            }

            if (tmrHeartBeat != null)
            {
                tmrHeartBeat.Dispose();
                tmrHeartBeat = null;
            }

            var nodes = NetNodes;
            foreach (var node in nodes)
            {
                SendMsgEventDetach(node);
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Linear scan over a snapshot that returns the first node with the address; if two nodes
        /// share a link address, the result is whichever comes first in the snapshot.
        /// </summary>
        protected cNetNode FindNodeFromLinkAddress(uint uLinkAddress)
        {
            var nodes = Nodes.Values.ToList();
            foreach (var node in nodes)
            {
                if (node.LinkAddress == uLinkAddress)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Sent straight to the given link address rather than through the handle-based queue, so
        /// no node needs to exist for that address. The caller chooses guaranteed or quick
        /// delivery.
        /// </summary>
        protected void GetHandleByLink(uint uLinkAddress, bool bGuaranteed)
        {
            var handle_msg = new sMsg(0)
                {
                    Source = 0xFF000001u,                                       // we're sending
                    Destination = 0x7FFF0001u,                                  // LSB is object number
                    Mindex = 0,                                                 // n/a
                    DataType = DataTypes.DECLARED_BUFFER,                       // device info string
                    MethodCode = eMethodCodes.METHOD_GET,
                    Voice = 0,
                    Layer = 0,
                    Parameter = 0,
                    DeliveryService = bGuaranteed ? DeliveryServices.DSVC_GUARANTEED : DeliveryServices.DSVC_QUICK
                };

            SendToLink(handle_msg, uLinkAddress);
        }

        /// <summary>
        /// Returns null and changes nothing when the handle is already present. The send event is
        /// attached before the node is added, and the add event fires before NetworkNumber and
        /// ConnectionTime are set, so handlers still see those values unset.
        /// </summary>
        protected cNetNode CreateNodeAndAddToCollection(uint deviceHandle, uint linkAddress, short interfaceVersion, float? firmwareVersion, short model, 
            string modelName, string deviceName, short lindexType, PhysicalAddress macAddress)
        {
            if (Nodes.ContainsKey(deviceHandle))
            {
                return null;
            }
            var newNode = new cNetNode(deviceHandle, linkAddress);

            SendMsgEventAttach(newNode);

            newNode.KeepAliveTime = KeepAliveTimePeriod;
            newNode.InterfaceVersion = interfaceVersion;
            newNode.FirmwareVersion = firmwareVersion;
            newNode.Model = (uint)model;
            newNode.ModelName = modelName;
            newNode.DeviceName = deviceName;
            newNode.LindexType = lindexType;
            newNode.MACAddress = macAddress;

            Nodes.TryAdd(deviceHandle, newNode);
            OnNetNodeAddEvent(newNode);
            newNode.NetworkNumber = NetNumber;
            newNode.ConnectionTime = ConnectionTimePeriod;

            return newNode;
        }

        /// <summary>
        /// Serializes the message and hands the bytes to Link.SendLL. Every exception, including
        /// the one from a null Link, is logged and swallowed, so callers get no sign of failure.
        /// </summary>
        protected virtual void SendToLink(sMsg msg, uint linkAddress)
        {
            try
            {
                var msgBytes = _msgToBytes.Parse(msg);
                if (!string.IsNullOrEmpty(msg.Tag))
                {
                    Console.WriteLine($"cNetwork.SendToLink: {msg.Tag}\r\n");
                }

                Link.SendLL(msgBytes, linkAddress, 0, msg.DeliveryService, 0, msg.Tag);
            }
            catch (TextValidationException e)
            {
                LoggingProvider.Log(e.Message);
            }
            catch (Exception ex)
            {
                LoggingProvider.Log(ex);
            }
        }

        protected void DeviceDiscoveredOnDifferentSubnet()
        {
            // Passes a null address to the handlers.
            DeviceDiscoveredOnDifferentSubnetEvent?.Invoke(this, null);
        }

        protected void DevicesDiscoveredWithSameIpAddress()
        {
            DevicesDiscoveredWithSameIPAddressEvent?.Invoke(this);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Builds device info from the reply and sets the node's model. A blob of 4 bytes or fewer
        /// gets a fixed object layout plus counts chosen by DeviceType, and some types also queue a
        /// message through QflexTestAllowLogAlerts. Finally the host's file version is compared
        /// with MinPodWareVersion.
        /// </summary>
        private void ExtractDeviceInfo(uint handle, byte[] abyDeviceInfo)
        {
            var factory = new sDeviceInfoFactory();
            var defaultDeviceInfo = factory.Create(abyDeviceInfo);
            // The result of SetNodeModel is ignored, so an unknown handle still goes through the
            // rest of the method.
            SetNodeModel(handle, (short)defaultDeviceInfo.DeviceType);
    
            if (abyDeviceInfo.Length <= 4) // this is an old device with no device info
            {
                defaultDeviceInfo.FirstInObject = 10;
                defaultDeviceInfo.InObjectDelta = 15;
                defaultDeviceInfo.FirstOutObject = 40;
                defaultDeviceInfo.OutObjectDelta = 20;
                defaultDeviceInfo.NumIntermediates = 0;
                defaultDeviceInfo.FirstIntermediateObject = 0;
                defaultDeviceInfo.IntermediateObjectDelta = 0;
                defaultDeviceInfo.NumModulePresets = 0;
                defaultDeviceInfo.FirstModulePresetObject = 0;
                defaultDeviceInfo.MinPodWareVersion = 3000;

                // Types not listed keep whatever counts the factory produced.
                switch (defaultDeviceInfo.DeviceType)
                {
                    case 1102:
                    case 1104:
                    case 1236:
                    case 1252:
                    case 1308:
                    case 1310:
                    case 1312:
                    case 1357:
                    case 1683:
                    case 1996:
                        defaultDeviceInfo.NumIns = 2;
                        defaultDeviceInfo.NumOuts = 6;
                        defaultDeviceInfo.NumDevicePresets = 45;
                        defaultDeviceInfo.FirstDevicePresetObject = 173;

                        break;

                    case 1103:
                    case 1169:
                    case 1309:
                    case 1311:
                        defaultDeviceInfo.NumIns = 2;
                        defaultDeviceInfo.NumOuts = 4;
                        defaultDeviceInfo.NumDevicePresets = 45;
                        defaultDeviceInfo.FirstDevicePresetObject = 173;

                        break;

                    case 1227:
                    case 1258:
                    case 1263:
                    case 1567:
                    case 2003:
                    case 2021:
                        defaultDeviceInfo.NumIns = 1;
                        defaultDeviceInfo.NumOuts = 2;
                        defaultDeviceInfo.NumDevicePresets = 0;
                        defaultDeviceInfo.FirstDevicePresetObject = 0;

                        break;

                    case 1878:
                        defaultDeviceInfo.NumIns = 2;
                        defaultDeviceInfo.NumOuts = 2;
                        defaultDeviceInfo.NumDevicePresets = 0;
                        defaultDeviceInfo.FirstDevicePresetObject = 0;

                        break;

                    case 2411:
                        defaultDeviceInfo.NumIns = 0;
                        defaultDeviceInfo.NumOuts = 0;
                        defaultDeviceInfo.NumDevicePresets = 0;
                        defaultDeviceInfo.FirstDevicePresetObject = 0;

                        break;

                    case 1954:
                    case 1956:
                        defaultDeviceInfo.NumIns = 1;
                        defaultDeviceInfo.NumOuts = 2;
                        defaultDeviceInfo.NumDevicePresets = 0;
                        defaultDeviceInfo.FirstDevicePresetObject = 0;
                        QflexTestAllowLogAlerts(handle);

                        break;

                    case 1953:
                    case 1955:
                        defaultDeviceInfo.NumIns = 1;
                        defaultDeviceInfo.NumOuts = 1;
                        defaultDeviceInfo.NumDevicePresets = 0;
                        defaultDeviceInfo.FirstDevicePresetObject = 0;
                        QflexTestAllowLogAlerts(handle);

                        break;

                    default:
                        break;
                }
            }

            // The info is stored only if the node exists; the version check below runs either way.
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                node.DeviceInfo = defaultDeviceInfo;
                node.NeedsTreeUpdate = true;
            }

            // Only the first digit of the build part is used, and c - 48 turns that digit
            // character into its value: major 3, minor 5 and build 72 give 3*1000 + 5*10 + 7 =
            // 3057.
            string buildChar = _fvi.FileBuildPart.ToString();

            char c = buildChar[0];
            int buildNumber = c - 48;
            int actualPodWareVersion = (_fvi.FileMajorPart * 1000) + (_fvi.FileMinorPart * 10) + buildNumber;
            if (actualPodWareVersion < defaultDeviceInfo.MinPodWareVersion)
            {
                // Only sets the static flag, so this branch takes effect at most once per process;
                // nothing else happens when the version is lower.
                if (!_podWareOldWarningDisplayed)
                {
                    _podWareOldWarningDisplayed = true;
                }
            };
        }

        private List<cNetNode> GetNodes()
        {
            var nets = new List<cNetNode>();
            var nodes = Nodes.Values.ToList();

            foreach (var node in nodes)
            {
                nets.Add(node);
            }

            return nets;
        }

        /// <summary>
        /// Every node attached through SendMsgEventAttach sends through here, so node messages pass
        /// through the queue and the consumer thread.
        /// </summary>
        private void Node_SendMsgEvent(object sender, sMsg msg)
        {
            ConsumeMessage(msg);
        }

        /// <summary>
        /// Queued rather than sent directly, so it goes out after any messages already waiting. The
        /// byte value travels in Parameter, and Data is not set.
        /// </summary>
        private void QflexTestAllowLogAlerts(uint handle)
        {
            var msg = new sMsg
            {
                Source = 0xFF000001u,                                   // we're sending
                Destination = 1 | handle, 	                            // LSB is object number
                Mindex = 42,
                DataType = DataTypes.BYTE,
                MethodCode = eMethodCodes.METHOD_SEND,
                Voice = 0,
                Layer = 0,
                Parameter = 1,
                DeliveryService = DeliveryServices.DSVC_GUARANTEED
            };

            ConsumeMessage(msg);
        }

        /// <summary>
        /// Registers for the summary alarm object on object 1 of the device; the payload names this
        /// side's source address and the same object.
        /// </summary>
        private void RegisterAlert(uint handle)
        {
            var msg = new sMsg(12)
            {
                Source = 0xFF000001u,                                   // we're sending
                Destination = 1 | handle, 	                            // LSB is object number
                Mindex = (ushort)eDomMethods.AO_SUM_ALARM,              // summary alarm object
                DataType = DataTypes.DECLARED_BUFFER,                   // device info string
                MethodCode = eMethodCodes.METHOD_REGISTER,
                Voice = 0,
                Layer = 0
            };

            var encoder = new PlantAssignmentDataPayloadEncoderProvider();
            msg.Data = encoder.Create(0xFF000001u, (uint)eDomMethods.AO_SUM_ALARM, 0, 0, DataTypes.DECLARED_BUFFER);
            ConsumeMessage(msg);
        }

        /// <summary>
        /// The same kind of registration on object 5, with source 0xFF000005u matching that object
        /// number and a UINT16 payload.
        /// </summary>
        private void RegisterWorstAlarm(uint handle)
        {
            var msg = new sMsg(12)
            {
                Source = 0xFF000005u,                                   // we're sending
                Destination = 5 | handle, 	                            // LSB is object number
                Mindex = 0,                                             // n/a
                DataType = DataTypes.DECLARED_BUFFER,                   // device info string
                MethodCode = eMethodCodes.METHOD_REGISTER,
                Voice = 0,
                Layer = 0
            };
            var encoder = new PlantAssignmentDataPayloadEncoderProvider();
            msg.Data = encoder.Create(0xFF000005u, 0, 0, 0, DataTypes.UINT16);  // send as UINT16 to emulate a powermon device
            ConsumeMessage(msg);
        }

        public delegate void DevicesDiscoveredOnDifferentSubnetEventHandler(object sender, IPAddress ipAddress);

        public delegate void DevicesDiscoveredWithSameIPAddressEventHandler(object sender);

        /// <summary>
        /// Return true to accept a handle in ChangeHandle even though it is already a key in Nodes.
        /// </summary>
        public delegate bool UniqueDeviceHandleCheckEventHandler(cNetwork network, uint deviceHandle);

        /// <summary>
        /// += adds one subscription per call, so attaching the same node twice would queue each of
        /// its messages twice; -= removes one subscription.
        /// </summary>
        private void SendMsgEventAttach(cNetNode netNode)
        {
            netNode.SendMsgEvent += Node_SendMsgEvent;
        }

        private void SendMsgEventDetach(cNetNode netNode)
        {
            netNode.SendMsgEvent -= Node_SendMsgEvent;
        }

        // sets the device config name display string
        private void SetNodeConfigName(uint handle, byte[] configname)
        {
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                var buff = new BlobProvder();
                node.ConfigName = buff.BlobToString(configname);
            }
        }

        /// <summary>
        /// Only the device name, model, model name and version setters mark NeedsTreeUpdate; the
        /// config name, hardware version, hop role and UI data setters do not.
        /// </summary>
        private void SetNodeDeviceName(uint handle, byte[] deviceName)
        {
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                var buff = new BlobProvder();
                node.DeviceName = buff.BlobToString(deviceName);
                node.NeedsTreeUpdate = true;
            }
        }

        private void SetNodeHardwareVersion(uint handle, short version)
        {
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                node.HardwareVersion = version;
            }
        }

        private void SetNodeHopRole(uint handle, ushort uHopRole)
        {
            if (!Nodes.ContainsKey(handle))
            {
                return;
            }
            var node = Nodes[handle];
            node.HopRole = uHopRole;
        }

        /// <summary>
        /// Returns false for an unknown handle. The short model is cast to uint, so a negative
        /// value wraps: -1 becomes 4294967295.
        /// </summary>
        private bool SetNodeModel(uint handle, short model)
        {
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                node.Model = (uint)model;
                node.NeedsTreeUpdate = true;
            }
            else
            {
                return false;
            }

            return true;
        }

        // sets the model name that is displayed in the device manager.
        private void SetNodeModelName(uint handle, byte[] modelName)
        {
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                var buff = new BlobProvder();
                node.ModelName = buff.BlobToString(modelName);
                node.NeedsTreeUpdate = true;
            }
        }

        private void SetNodeUiData(uint handle, byte[] uiData)
        {
            if (!Nodes.ContainsKey(handle))
            {
                return;
            }
            var node = Nodes[handle];
            node.UiData = uiData;
        }

        private void SetNodeVersion(uint handle, short version)
        {
            if (Nodes.ContainsKey(handle))
            {
                var node = Nodes[handle];
                // The value arrives in thousandths: a reply of 3057 gives 3.057.
                node.FirmwareVersion = version / 1000f;
                node.NeedsTreeUpdate = true;
            }
        }

        /// <summary>
        /// Uses the same discovery countdown as the OIP handler, but its queue loop only dequeues,
        /// without starting node timers; it then runs DerivedNetJobs on every node. workDone is
        /// reset before that pass, so it starts true only if the link is busy.
        /// </summary>
        private void TmrNodeScan_Elapsed(object sender, EventArgs e)
        {
            if (Link == null)
                return;

            if (!bInTimerTick)
            {
                bInTimerTick = true;

                bool workDone = false;
                if (!Link.TransmitBusy)
                {
                    if (--nCdTimer <= 0)
                    {
                        ContinuousDiscovery();
                        nCdTimer = 5;
                        workDone = true;
                    }
                }

                if (Nodes.Count > 0)
                {
                    try
                    {
                        for (int i = 0; i < Nodes.Count; i++)
                        {
                            if (_netNodeQueue.IsEmpty)
                            {
                                Nodes.Values.ToList().ForEach(n => _netNodeQueue.Enqueue(n));
                            }

                            if (_netNodeQueue.IsEmpty)
                                continue;

                            _netNodeQueue.TryDequeue(out _);

                            if (Link.TransmitBusy)
                            {
                                workDone = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingProvider.Log(ex.ToString());
                    }
                }

                try
                {
                    workDone = false;

                    var nodes = Nodes.Values.ToList();
                    int nDerivedCommands = 0;

                    if (Link.TransmitBusy)
                    {
                        workDone = true;
                    }

                    foreach (var mg in nodes)
                    {
                        if (DerivedNetJobs(mg, workDone))
                        {
                            // With six nodes all returning true, the fifth true return brings the
                            // count to 5, above the cap of 4, so only the sixth node is called
                            // with dontSendAnything true; the loop still visits every node.
                            if (++nDerivedCommands > nNETNODE_MAX_SERVICES)
                            {
                                workDone = true;     // force termination of loop
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingProvider.Log(ex);
                }
            }

            bInTimerTick = false;
        }

        /// <summary>
        /// Created with the instance and set to null by Dispose, so Dispose checks each for null
        /// before disposing it.
        /// </summary>
        private ThreadingTimer tmrNodeScan = new ThreadingTimer();
        private ThreadingTimer tmrHeartBeat = new ThreadingTimer();
        private string localhostname = "";
        private string networkname = "";

        #endregion
    }
}
