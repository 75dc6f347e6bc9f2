using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Branding;
using Daltetia.Configuration;
using Daltetia.StackLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.GarsanixLib;
using Daltetia.PodConst;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Provides concrete discovery service for physical units (retail supporting versions).
    /// Represents a strategy pattern for non-sound bite device retail unit.
    ///
    /// This type is managed by MEF (Managed Extensibilty Framework).
    /// </summary>
    [DeviceDiscoveryServiceMetaData("garsanix.physical.device.discovery.retail.1", false)]
    [Export(typeof(IDeviceDiscoveryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PhysicalDeviceDiscoveryService : IDeviceDiscoveryService, IDisposable
    {
        public event EventHandler<IDeviceDiscoveredInfo> DeviceFound = delegate { };
        public event EventHandler<IDeviceDiscoveredInfo> DeviceLost = delegate { };
        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected = delegate { };
        public event EventHandler Started = delegate { };
        public event EventHandler Stopped = delegate { };

        [Import] 
        private Lazy<IGarsanixTraceListener> _garsanixTracerAutofac;

        [Import]
        private IOemBrandingInfoProvider _brandInfoProvider;

        [Import]
        private IEventAggregator _eventAggregator;

        private IGarsanixTraceListener _garsanixTracerProvider;
        private List<IOemInfo> _oemInfo;
        internal cNetworkOi network;
        private bool _isDisposed;
        private InsertExceptionEvent _logExceptionEvent;
        private InsertInfoEvent _logInfoEvent;
        private IMultiMessageDecoderProvider _messageDecoderParser;
        private readonly DeviceHandleProvider _handleInterrogator;
        private Timer _tmr;
        private readonly ConcurrentDictionary<uint, DeviceConnectionInfo> _connectionInfos;
        private readonly ConcurrentDictionary<uint, PhysicalGarsanixConnection> _physicalConnections;
        private readonly ConcurrentDictionary<uint, DiscoveredAlmevioDevice> _discovered = new ConcurrentDictionary<uint, DiscoveredAlmevioDevice>();
        private Action<IDeviceInfo, sMsg> _traceParse;

        // Constant defines the scheduled check for [physical-electrical] connectivity. The value is interms of milliseconds.
        private const int ConnectionTimePeriod = 8000;

        public PhysicalDeviceDiscoveryService()
        {
            _handleInterrogator = new DeviceHandleProvider();
            _connectionInfos = new ConcurrentDictionary<uint, DeviceConnectionInfo>();
            _physicalConnections = new ConcurrentDictionary<uint, PhysicalGarsanixConnection>();
        }

        /// <summary>
        /// Runs on a thread-pool thread every ConnectionTimePeriod. The timer is paused while
        /// reading, so callbacks never overlap even when reading takes longer than the period.
        /// </summary>
        private void ReadMessagesTimerCallback(object state)
        {
            if (_tmr == null && !_isDisposed)
                return;

            try
            {
                /// Turn off the timer while the method executes. If the timer is on
                /// and the user disables the driver; the driver needs to break out of its main loop.
                _tmr.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch (Exception)
            {
                return;
            }

            // This runs before the drain, so connection timing advances once per tick.
            network.AdvanceConnectionTimes();
            ReadMessages();

            if (_tmr == null && !_isDisposed)
                return;

            try
            {
                // After a read the next tick comes 100 ms later, and after that every 8000 ms
                // until the next callback reschedules it.
                _tmr.Change(dueTime: 100, period: ConnectionTimePeriod);
            }
            catch (Exception exMsg) { }
        }

        private void ReadMessages()
        {
            sMsg message = null;
            try
            {
                // Drains the stack queue until one of the stop states appears. Any other status,
                // including a received message, repeats the loop.
                do
                {
                    var getMessageResult = (StackStatii)network.GetMessage(out message);
                    if (getMessageResult == StackStatii.MESSAGE_RECIEVED)
                    {
                        if (message.MethodCode == eMethodCodes.CODE_MULTI_MESSAGE)
                        {
                            // Sub-messages that are themselves multi-messages are dropped rather
                            // than expanded again.
                            var explodedMessages = _messageDecoderParser
                                .Parse(message)
                                .Where(subMsg => subMsg.MethodCode != eMethodCodes.CODE_MULTI_MESSAGE);
                            foreach (var singleMessage in explodedMessages)
                            {
                                // The handle comes from the outer message source, because every
                                // sub-message belongs to the same device.
                                var handle = _handleInterrogator.GetDeviceHandle(message.Source);
                                PhysicalGarsanixConnection conn;
                                if (_physicalConnections.TryGetValue(handle, out conn))
                                {
                                    conn.Parse(singleMessage);
                                    _traceParse(conn.DeviceInfo, singleMessage);
                                }
                                else
                                {
                                    // Messages from devices with no connection are handed back to
                                    // the network layer.
                                    network.ConsumeMessage(singleMessage);
                                }
                            }
                        }
                        else
                        {
                            var handle = _handleInterrogator.GetDeviceHandle(message.Source);
                            PhysicalGarsanixConnection conn;
                            if (_physicalConnections.TryGetValue(handle, out conn))
                            {
                                conn.Parse(message);
                                _traceParse(conn.DeviceInfo, message);
                            }
                            else
                            {
                                network.ConsumeMessage(message);
                            }
                        }
                    }

                    // Break out if we have encountered the following states...
                    switch (getMessageResult)
                    {
                        case StackStatii.NO_MESSAGES:
                        case StackStatii.STOPPING_RETRIES:
                        case StackStatii.CONNECTION_FAULT:
                        // A duplicate message ends this drain. Any messages still queued wait for
                        // the next timer tick.
                        case StackStatii.MESSAGE_DUPLICATE:
                        {
                            return;
                        }
                    }
                } while (true);
            }
            catch (Exception readMessagesEx)
            {
                LoggingProvider.Log(readMessagesEx);

                // This is an exception record notification. 
                var logReport = new LoggingProviderReportFormatter();
                var builderForException = logReport.Build();

                // When the failure happened before the first message was read, the title has no
                // message details.
                var messageSubTitleNode = message != null ?
                    string.Format(Properties.Resources.ReadMessagesExMsg1, message.Source, message.Mindex, message.Layer) :
                    string.Empty;

                var readMessagesInfoEx = new LogExceptionInfo
                {
                    Exception = readMessagesEx,
                    Title = string.Format(Properties.Resources.ReadMessagesExMsg2, messageSubTitleNode),
                    Details = builderForException.ToString()
                };

                _logExceptionEvent.Publish(readMessagesInfoEx);
            }
        }

        public bool IsRunning { get; private set; }

        private void NewNetworkNodeAddedEventHandler(object sender, DictionaryAddEventArgs eventArgs)
        {
            var interfaceVersion = eventArgs.Node.InterfaceVersion;
            var firmwareVersion = eventArgs.Node.FirmwareVersion;
            var modelNo = (short)eventArgs.Node.Model;
            var modelName = eventArgs.Node.ModelName;

            // Both branches call OnDeviceFound, so a node that is already known is reported again.
            // OnDeviceFound itself keeps the first connection for each handle.
            if (!_connectionInfos.ContainsKey(eventArgs.Node.DeviceHandle))
            {
                OnDeviceFound(eventArgs.Node, (cNetwork)sender, interfaceVersion, firmwareVersion, modelNo, modelName);
            }
            else
            {
                OnDeviceFound(eventArgs.Node, (cNetwork)sender, interfaceVersion, firmwareVersion, modelNo, modelName);
            }
        }

        public void Start()
        {
            // A no-op trace delegate by default lets ReadMessages call it without a null check.
            _traceParse = (conn, msg) => { };

            if (PhysicalDeviceDiscoverySection.Default.TracingEnabled)
            {
                // The tracer is resolved only when tracing is enabled, which defers its
                // construction.
                _garsanixTracerProvider = _garsanixTracerAutofac.Value;
                _traceParse = (conn, msg) => _garsanixTracerProvider.Recieved(conn, msg);
            }

            _logExceptionEvent = _eventAggregator.GetEvent<InsertExceptionEvent>();
            _logInfoEvent = _eventAggregator.GetEvent<InsertInfoEvent>();

            // Actual message decode/explode provider.
            _messageDecoderParser = new ExplodeMultiMessageDecoderProvider2();

            /// Create network without sound bite.
            network = new cNetworkOip(FileVersionInfo.GetVersionInfo(typeof(PhysicalDeviceDiscoveryService).Assembly.Location));
            network.NetNodeAddedEventHandler += NewNetworkNodeAddedEventHandler;
            // Branding is read on the first Start and the provider is then released; later Starts
            // reuse the branding already read.
            if (_brandInfoProvider != null)
            {
                _oemInfo = _brandInfoProvider.Fetch().ToList();
                _brandInfoProvider = null;
            }

            this.IsRunning = true;
            network.GoOnline();
            network.InitDiscovery();
            network.DiscoveringDevices = true;

            var logReport = new LoggingProviderReportFormatter();
            var builder = logReport.Build();
            _logInfoEvent.Publish(new LogInformation
            {
                Title = Properties.Resources.String26,
                Details = builder.ToString()
            });

            // Discovery runs in the background so that Start returns without waiting for it to
            // finish.
            Task.Run(() => network.DiscoverDevices());

            Started(this, EventArgs.Empty);

            // Created last, so the first callback never sees a null network or a null decoder.
            _tmr = new Timer(ReadMessagesTimerCallback, state: null, dueTime: 0, period: ConnectionTimePeriod);
        }

        public void Stop()
        {
            // Only pauses the timer. It is not disposed, so a later Start replaces it without
            // disposing the old one.
            if (_tmr != null)
                _tmr.Change(Timeout.Infinite, Timeout.Infinite);

            if (network != null)
            {
                this.network.DiscoveringDevices = false;
                network.GoOffline();
                network.Dispose();

                /// Remove the device found handler
                network.NetNodeAddedEventHandler -= NewNetworkNodeAddedEventHandler;
            }

            this.IsRunning = false;

            // A tick already in progress can then hit a null decoder. That exception is logged by
            // ReadMessages.
            _messageDecoderParser = null;

            Stopped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Call this method when a ethernet behind this physical device is found.
        /// </summary>
        /// <param name="netNode">The network node of the device.</param>
        /// <param name="network">The network.</param>
        private void OnDeviceFound(cNetNode netNode, cNetwork network, short interfaceVersion, float? firmwareVersion, int modelNo, string modelName)
        {
            network.FoundDevices = true;

            var deviceName = netNode.DeviceName;

            /// DEVELOPER NOTE: This is important because sometimes the nodevice is online but not fully in the network list and if the firmware has not been fetched we receive a random huge number. This will cause an exception because it will be cast to word.
            if (!firmwareVersion.HasValue)
                firmwareVersion = 0f;

            /// a) Unit device model no is supported.
            /// b) Display name for the device model.
            var supportModels = new List<ISupportedDeviceModel>();
            // Collects every model from every OEM whose number matches this node.
            _oemInfo.ForEach(oem => supportModels.AddRange(oem.SupportedModels.Where(m => m.ModelNumber == modelNo).Select(m => m)));

            // An unsupported model that has no name of its own is named as unknown, as the Almevio
            // discovery names it.
            var modelDisplayName = string.IsNullOrWhiteSpace(modelName)
                ? supportModels.FirstOrDefault()?.ModelName ?? $"Unknown model {modelNo} (not found for OEM(s): {string.Join(", ", _oemInfo.Select(o => o.OemName))})"
                : modelName;

            var infos = supportModels
                .Select(i => new { Architecture = i.Architecture, Inputs = i.Inputs, Outputs = i.Outputs })
                .Distinct();
            // Null when no OEM supports the model: the device is then found unresolvable, without
            // architecture or channel counts, and the supervisor refuses its model. When several
            // OEMs do, the first distinct hardware description wins.
            var aux = infos.FirstOrDefault();

            var device = new DeviceInfo
            {
                /// Mandatory properties to optimize identification to distinguish physical units from one another.
                ModelNo = modelNo,
                FirmwareVersion = (int)firmwareVersion,
                InterfaceNo = interfaceVersion,

                DeviceHandle = netNode.DeviceHandle,
                IsDanteInstalled = netNode.IsDanteInstalled,
                DeviceName = deviceName.Trim(),
                OemModelName = modelDisplayName.Trim(),
                
                /// Manditory for all physical connected devices.
                Architecture = aux?.Architecture ?? default,
                InputChannelCount = aux?.Inputs ?? 0,
                OutputChannelCount = aux?.Outputs ?? 0
            };

            // A connection is built on every call, but only the first one for each handle is
            // stored; later ones are not used.
            var conn = new PhysicalGarsanixConnection(device, network, netNode);
            conn.AddNewDeviceConnection(netNode);

            if (!_connectionInfos.ContainsKey(netNode.DeviceHandle))
            {
                // The connection is stored first and the info second, so the info exists only for
                // handles whose connection was stored.
                if (_physicalConnections.TryAdd(netNode.DeviceHandle, conn))
                {
                    _connectionInfos.TryAdd(netNode.DeviceHandle, new DeviceConnectionInfo
                    {
                        InterfaceNumber = interfaceVersion,
                        IsConnected = netNode.Connected,
                        NetNode = netNode
                    });
                }
            }

            var logReport = new LoggingProviderReportFormatter();
            var builder = logReport.Build();
            _logInfoEvent.Publish(new LogInformation
            {
                Title = Properties.Resources.TraceTitle,
                Details = builder.ToString()
            });

            // Found devices are offered as discovered info; RequestConnection then hands over the
            // stored connection for the handle.
            var found = new DiscoveredAlmevioDevice { InterfaceVersion = interfaceVersion, DeviceInfo = device, LocalIpAddress = conn.Address, Port = conn.PortNo, IsUnresolvable = aux == null };
            _discovered[netNode.DeviceHandle] = found;
            DeviceFound?.Invoke(this, found);
        }

        public ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices() =>
            new ReadOnlyCollection<IDeviceDiscoveredInfo>(_discovered.Values.Cast<IDeviceDiscoveredInfo>().ToList());

        /// <summary>
        /// A device connects when a connection was stored for its handle at discovery.
        /// </summary>
        public Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceInfo> devicesToConnect)
        {
            var result = new Dictionary<IDeviceInfo, bool>();
            foreach (var device in devicesToConnect)
            {
                result[device] = _physicalConnections.TryGetValue(device.DeviceHandle, out PhysicalGarsanixConnection conn);
                if (result[device])
                    DeviceConnected(this, new DeviceConnectedEventArgs(conn));
            }
            return Task.FromResult(result);
        }

        public void Close(uint deviceHandle)
        {
            if (_physicalConnections.TryRemove(deviceHandle, out PhysicalGarsanixConnection conn))
                conn.Dispose();
            _connectionInfos.TryRemove(deviceHandle, out _);
            _discovered.TryRemove(deviceHandle, out _);
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            // The timer is disposed before the flag is set. A callback that is already running can
            // then see a null timer and return at the next check.
            _tmr?.Dispose();
            _tmr = null;
            network?.Dispose();
            _isDisposed = true;
        }
    }
}
