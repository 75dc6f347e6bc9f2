/*
 * Represents one physical device reached through a connection, tracks its readiness and drives the
 * initial value sync. The device factory fills in the connection, mediators, sync items and
 * commands through SetDeviceFields after construction. BasicDeviceSetup, Synchronize or a
 * reconnect then mark the device as syncing and run _synchronize on a background thread, which
 * starts a SynchronisationAuditorProvider. The auditor's Synchronized or TimedOut handler finishes
 * the sync, but the device only becomes ready when the OEM authenticator raises Authenticated;
 * Unauthenticated marks it timed out and unavailable instead. All status flags are written under
 * _padlock, and the public events are raised after the lock is released.
 */
using Prism.Logging;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Data;
using Daltetia.Configuration;
using Daltetia.Session;
using Newtonsoft.Json;
using Daltetia.Dbug;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Exported as NonShared, so every MEF import or export-factory call gets its own device
    /// instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(PhysicalGarsanixDevice))]
    [DebuggerDisplay("{DeviceDispInfo}")]
    internal sealed class PhysicalGarsanixDevice : IDevice, IDeviceSynchronizable, IDeviceEntitiesSynchronizable,
        ICommunicationTrafficJournal, IDeviceOverlayable, IDeviceLayerProbeable, IPhysicalDevice, IDeviceFactoryResettable, IDisposable
    {
        /// <summary>
        /// Backs the DebuggerDisplay attribute, so the debugger shows the connection's device info
        /// for this object.
        /// </summary>
        [DebuggerHidden]
        internal string DeviceDispInfo => DeviceInfo.ToString();

        /// <summary>
        /// Counts disconnects seen since construction; the timeout report passes this count plus
        /// one, so after two disconnects it reports 3.
        /// </summary>
        private int _connectionCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IConnection _connection;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GarsanixTrafficJournal _journal;

        /// <summary>
        /// Always the mediator cast to IOemAuthentication, assigned by the Mediator setter; its
        /// Authenticated and Unauthenticated events decide the final ready state.
        /// </summary>
        private IOemAuthentication _deviceAuthenticator;

        /// <summary>
        /// Handed to each LayerSyncAuditor built by Create.
        /// </summary>
        internal IFetchInputChannelLayerValuesCommand FetchLayerCommand { get; set; }

        /// <summary>
        /// Built in SetDeviceFields from the special entities and endpoint; the sync auditor runs
        /// it through the callback given to Start.
        /// </summary>
        internal FetchLayerZeroValuesCommand FetchLayerZeroCommand { get; set; }

        internal AssignToAllObjectsCommand AssignToAllObjectsCommand { get; set; }

        /// <summary>
        /// Taken from the special entities in SetDeviceFields and passed to FlushModuleLayerCommand
        /// by Clear.
        /// </summary>
        internal OverlayFlush OverlayFlusher { get; set; }

        /// <summary>
        /// Used by Add, Remove and Create, always under _padlock.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IGarsanixConnectionLayersMediator _layersMediator;

        public IDeviceModelLayout Layout { get; internal set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isDisposed;

        /// <summary>
        /// Created fresh by each _synchronize run and taken out and disposed by CleanupSyncAuditor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SynchronisationAuditorProvider _syncAuditor;

        /// <summary>
        /// LayerMembers give the object and method pairs the sync waits for; Periodics, when
        /// present, filter the endpoint in CreateSynchroniser and are planted on the endpoint after
        /// a sync.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDeviceLayerSyncInfo _syncItems;

        /// <summary>
        /// Guards the status flags and the swapping of connection, mediators and commands.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _padlock;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IEventAggregator _eventAggregator;

        private readonly ExportFactory<DeviceInfoToDebugDeviceInfoConverter> _deviceInfoConverterExportFactory;

        /// <summary>
        /// Each factory is turned into a short-lived export on every sync completion, used once and
        /// disposed.
        /// </summary>
        private readonly IEnumerable<ExportFactory<IDeviceValuesAutoCorrectProvider>> _valueCorrectors;

        #region [class box]
        public bool IsReady
        {
            get;
            private set;
        }

        public bool IsUnavailable
        {
            get;
            private set;
        }

        public bool RequiresFirmwareUpdate { get; set; }

        /// <summary>
        /// Flags are changed under the lock, then Unavailable is raised before Terminated.
        /// </summary>
        public void Terminate()
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(Terminate)}");
            lock (_padlock)
            {
                this.IsUnavailable = true;
                this.IsReady = false;
            }
            Unavailable(this, EventArgs.Empty);
            Terminated(this, EventArgs.Empty);
        }

        public bool IsTimedout
        {
            get;
            private set;
        }

        public bool IsSynchronizing
        {
            get;
            private set;
        }

        public bool IsOemAuthenticationFailed { get; private set; }

        /// <summary>
        /// Reads the flag under the lock, as the authenticator may set it from another thread.
        /// </summary>
        private bool HasOemAuthenticationFailed()
        {
            lock (_padlock) return this.IsOemAuthenticationFailed;
        }

        /// <summary>
        /// Null until a connection has been set.
        /// </summary>
        public IDeviceInfo DeviceInfo => _connection?.DeviceInfo;

        public WorstAlarmSeverity WorstAlarmSeverity { get; private set; }

        public WorstAlarmReason WorstAlarmReason { get; private set; }

        /// <summary>
        /// Returns a completed task when a sync is already running. Otherwise it subscribes to
        /// disconnects, resets the flags and raises Started, then runs _synchronize on the thread
        /// pool; the sync outcome comes later through the auditor's Synchronized or TimedOut
        /// handlers, not through this task.
        /// </summary>
        public Task Synchronize()
        {
            lock (_padlock)
            {
                if (this.IsSynchronizing)
                    return Task.CompletedTask;
            }

            AddDisconnectedSubscription();

            MakeStartSyncing();

            return Task.Run(new Action(_synchronize));
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription however often this is called,
        /// since removing an absent handler does nothing.
        /// </summary>
        private void AddDisconnectedSubscription()
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(AddDisconnectedSubscription)}");
            _connection.DeviceDisconnected -= Connection_DeviceDisconnected;
            _connection.DeviceDisconnected += Connection_DeviceDisconnected;
        }

        private void AddConnectedSubscription()
        {
            _connection.DeviceConnected -= Connection_DeviceConnected;
            _connection.DeviceConnected += Connection_DeviceConnected;
        }

        /// <summary>
        /// All items must belong to one device; an empty sequence makes First throw.
        /// </summary>
        public IEntitySynchroniser CreateSynchroniser(IEnumerable<EntityBase> items, TimeSpan timeout)
        {
            EntityBase item = items.First();

            if (items.Any(i => !i.Device.Equals(item.Device)))
                throw new Exception("More than 1 device is present in items");

            IGarsanixEndpoint endpoint = _connection as IGarsanixEndpoint;
            if(endpoint == null) throw new InvalidOperationException($"Connection does not implement {nameof(IGarsanixEndpoint)}");

            // With periodics configured, the endpoint is wrapped in GarsanixEndpointPeriodicFilter
            // before use.
            if (_syncItems?.Periodics != null && _syncItems.Periodics.Any())
                endpoint = new GarsanixEndpointPeriodicFilter(endpoint, _syncItems.Periodics);

            // The synchroniser gets the possibly filtered endpoint, not the raw connection.
            return new EntitySynchroniser(items, timeout, endpoint, _eventAggregator);
        }
        #endregion

        /// <summary>
        /// Resets the flags for a new sync: the device counts as unavailable and not ready until
        /// authentication succeeds, and progress restarts at 0.
        /// </summary>
        private void MakeStartSyncing()
        {
            lock (_padlock)
            {
                this.IsSynchronizing = true;
                this.IsTimedout = false;
                this.IsOemAuthenticationFailed = false;
                this.IsReady = false;
                this.IsUnavailable = true;
                this.Progress = 0;
            }
            // With a firmware update pending the flags are still reset, but Started and the 0%
            // progress event are not raised.
            if (RequiresFirmwareUpdate)
                return;

            Started(this, EventArgs.Empty);
            ProgressChanged(this, new SyncProgressChangedEventArgs(0));
        }

        private void _synchronize()
        {
            if (RequiresFirmwareUpdate)
                return;

            // While a sync runs, a reconnect must not start a second one. The subscription is
            // restored on timeout, on completion or on disconnect.
            _connection.DeviceConnected -= Connection_DeviceConnected;

            // One tracking item per layer member, keyed by object and method number.
            List<SyncTrackingItem> items = _syncItems.LayerMembers.Select(i =>
                new SyncTrackingItem(i.ObjectNumber, i.MethodNumber)).ToList();

            _syncAuditor = new SynchronisationAuditorProvider();
            _syncAuditor.ProgressChanged += SyncAuditor_ProgressChanged;
            _syncAuditor.Synchronized += Iota_SyncAuditor_Synchronized;
            _syncAuditor.TimedOut += Iota_syncAuditor_TimedOut;

            // Auditor handlers are attached before Start so no outcome is missed; the
            // authenticator is told to observe the password before inbound traffic starts.
            _deviceAuthenticator.ObservePassword();


            // Outbound traffic stops and inbound starts for the sync;
            // Iota_SyncAuditor_Synchronized restarts outbound.
            _mediator.StopOutbound();
            _mediator.StartInbound();

            // The configured value is in milliseconds, so a SyncTimeout of 30000 gives a 30 second
            // limit; the IDE value applies under a debugger or in debug mode.
            var timespan = new TimeSpan(0, 0, 0, 0, Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode ? PhysicalDeviceDiscoverySection.Default.IdeSyncTimeout : PhysicalDeviceDiscoverySection.Default.SyncTimeout);

            // The auditor watches the endpoint for the tracked items and runs
            // FetchLayerZeroCommand through the supplied callback.
            _syncAuditor.Start(_connection as IGarsanixEndpoint, items, timespan, () => FetchLayerZeroCommand.Execute());

            // Logs how many items the sync expects and the timeout in milliseconds.
            _eventAggregator.GetEvent<InsertInfoEvent>().Publish(new LogInformation
            {
                Title = Properties.Resources.InfoEventTitle1,
                Details = String.Format(Properties.Resources.InfoEventDetail1, items.Count, timespan.TotalMilliseconds)
            });
        }

        /// <summary>
        /// Arms both connection events, so a later connect starts a sync and a disconnect marks the
        /// device unavailable.
        /// </summary>
        public void BasicDeviceSetup()
        {
            AddConnectedSubscription();
            AddDisconnectedSubscription();
        }

        /// <summary>
        /// Only stores injected services; the connection and commands arrive later through
        /// SetDeviceFields, and members that use _connection need that call first.
        /// </summary>
        [ImportingConstructor]
        public PhysicalGarsanixDevice(
            IEventAggregator eventAggregator,
            ExportFactory<DeviceInfoToDebugDeviceInfoConverter> deviceInfoConverter,
            [ImportMany(typeof(IDeviceValuesAutoCorrectProvider))] IEnumerable<ExportFactory<IDeviceValuesAutoCorrectProvider>> valueCorrectors)
        {
            _padlock = new object();
            _eventAggregator = eventAggregator;
            _deviceInfoConverterExportFactory = deviceInfoConverter;
            _valueCorrectors = valueCorrectors;
        }

        public int Progress { get; private set; }
        /// <summary>
        /// Not available on this type; the handle can be read from DeviceInfo.DeviceHandle.
        /// </summary>
        public uint DeviceHandle => throw new NotSupportedException();

        public IConnection Connection => _connection;

        public IGarsanixEndpoint GarsanixEndpoint => _connection as IGarsanixEndpoint;

        private IGarsanixConnectionMediator _mediator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal IGarsanixConnectionMediator Mediator
        {
            get => _mediator;
            // The mediator must also implement IOemAuthentication, or the cast throws
            // InvalidCastException.
            set
            {
                _mediator = value;
                _deviceAuthenticator = (IOemAuthentication)_mediator;
                _deviceAuthenticator.Authenticated += DeviceAuthenticator_Authenticated;
                _deviceAuthenticator.Unauthenticated += DeviceAuthenticator_Unauthenticated;
            }
        }

        #region [allocators]
        /// <summary>
        /// The using statement captures the old connection before the assignment and disposes it
        /// after, so the replaced object is disposed; a null or non-disposable old value is
        /// skipped.
        /// </summary>
        internal void SetConnection(IConnection connection)
        {
            using (_connection as IDisposable) _connection = connection;
        }

        internal void SetJournal(GarsanixTrafficJournal trafficJournal)
        {
            _journal = trafficJournal;
        }

        internal void SetMediator(IGarsanixConnectionMediator connectionMediator)
        {
            // Goes through the Mediator property so the new authenticator's events get subscribed,
            // then disposes the previous mediator.
            using (_mediator as IDisposable) Mediator = connectionMediator;
        }

        internal void SetLayersMediator(IGarsanixConnectionLayersMediator connectionLayersMediator)
        {
            using (_layersMediator as IDisposable) _layersMediator = connectionLayersMediator;
        }

        internal void SetSyncItems(IDeviceLayerSyncInfo syncInfo)
        {
            using (_syncItems as IDisposable) _syncItems = syncInfo;
        }
        #endregion

        /// <summary>
        /// Unsubscribes from the connection and releases the auditor; it needs a connection to have
        /// been set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                _connection.DeviceDisconnected -= Connection_DeviceDisconnected;
                _connection.DeviceConnected -= Connection_DeviceConnected;
                CleanupSyncAuditor();
                _isDisposed = true;
            }
        }

        #region [events & team]
        /// <summary>
        /// Counts the disconnect, disposes the running auditor and marks the device unavailable and
        /// no longer syncing.
        /// </summary>
        private void Connection_DeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(Connection_DeviceDisconnected)}");
            Interlocked.Increment(ref this._connectionCount);
            _syncAuditor?.Dispose();

            lock (_padlock)
            {
                this.IsUnavailable = true;
                this.IsReady = false;
                this.IsSynchronizing = false;
            }

            // Re-arms DeviceConnected so the next reconnect starts a fresh sync.
            AddConnectedSubscription();

            // Forwards the connection's own sender and arguments.
            DeviceDisconnected?.Invoke(sender, e);
        }

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<EventArgs> Ready = delegate { };

        public event EventHandler<EventArgs> Unavailable = delegate { };

        public event EventHandler<EventArgs> Terminated = delegate { };

        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected = delegate { };

        public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent = delegate { };

        /// <summary>
        /// Progress is stored before forwarding, so handlers that read Progress see the new
        /// percentage.
        /// </summary>
        private void SyncAuditor_ProgressChanged(object sender, SyncProgressChangedEventArgs e)
        {
            this.Progress = e.Percentage;
            ProgressChanged(this, e);
        }

        public event EventHandler<EventArgs> Started = delegate { };

        public event EventHandler<SyncProgressChangedEventArgs> ProgressChanged = delegate { };

        public event EventHandler<EventArgs> Timeout = delegate { };

        public event EventHandler<EventArgs> Completed = delegate { };

        /// <summary>
        /// Runs when the auditor gives up waiting. It logs repeats, releases the auditor, publishes
        /// an error report, then either treats the sync as done when IgnoreSyncTimeout is set or
        /// marks the device timed out and unavailable.
        /// </summary>
        private void Iota_syncAuditor_TimedOut(object sender, TimeOutEventArgs e)
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(Iota_syncAuditor_TimedOut)}");

            if (e != null && e.RepeatedItems.Any())
            {
                ReportRepeatedItems(e.RepeatedItems);
            }

            // Detaches the handlers before reporting, so the auditor raises nothing further for
            // this run.
            CleanupSyncAuditor();

            StringBuilder sb = new StringBuilder();

            // Set difference with duplicates removed: expected {A, B, C} and received {A} give
            // missing {B, C}.
            var missing = e.Expected.Except(e.Received).ToList();

            sb.AppendLine(Properties.Resources.TimeourReportHeading);
            sb.AppendFormat(Properties.Resources.ItemsReceivedCount, e.Received.Count);
            sb.AppendLine();
            sb.AppendFormat(Properties.Resources.ItemsParsedCount, e.ParsedCount, e.Expected.Count);
            sb.AppendLine();
            sb.AppendFormat(Properties.Resources.UnrecognizedItemsCount, e.UnrecognizedMessages.Count);
            sb.AppendLine();
            sb.AppendFormat(Properties.Resources.MissingItemsCount, missing.Count, _connectionCount + 1);
            sb.AppendLine();

            DeviceDebugInfoProvider provider = new DeviceDebugInfoProvider();
            DeviceDebugInfo dev = provider.Fetch(_connection.DeviceInfo.ModelNo, _connection.DeviceInfo.InterfaceNo);

            // Only layer-zero debug entries are kept, matching the items this sync waits for.
            List<ObjectMethodDebugInfo> syncItems = dev.Items.Where(i => i.LayerNumber == 0).ToList();

            using (var converter = _deviceInfoConverterExportFactory.CreateExport())
            {
                // MissingSyncItems is an inner join on object and method number, so missing items
                // with no debug entry are left out of the report.
                TimeOutReport strings = new TimeOutReport
                {
                    Info = converter.Value.Parse(_connection.DeviceInfo),
                    MissingSyncItems = syncItems.Join(missing, d => new { d.ObjectNumber, d.MethodNumber }, x => new { x.ObjectNumber, x.MethodNumber }, (d, x) => d).ToList(),
                    UnrecognisedItems = e.UnrecognizedMessages
                };

                sb.AppendLine(JsonConvert.SerializeObject(strings, Formatting.Indented));
            }

            _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
            {
                Title = Properties.Resources.LogInfoEventTitle1,
                Details = sb.ToString()
            });

            // With IgnoreSyncTimeout set, a timeout is treated as success; in debug mode a
            // diagnostic event carrying the report is published as well.
            if (PhysicalDeviceDiscoverySection.Default.IgnoreSyncTimeout)
            {
                if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
                {
                    sb.AppendLine();
                    sb.AppendLine(Properties.Resources.String1);
                    _eventAggregator.GetEvent<DiagnosticEvent>().Publish(new DiagnosticEventInfo
                    {
                        Title = Properties.Resources.String2,
                        Details = sb.ToString()
                    });
                }
                // Null arguments make the Synchronized handler skip its repeated-item report.
                Iota_SyncAuditor_Synchronized(null, null);
            }
            else
            {
                // Without the override the device is timed out and unavailable, both connection
                // events are re-armed, and Timeout is raised before Unavailable.
                lock (_padlock)
                {
                    this.IsTimedout = true;
                    this.IsSynchronizing = false;
                    this.IsUnavailable = true;
                    this.IsReady = false;
                }
                AddConnectedSubscription();
                AddDisconnectedSubscription();
                Timeout(this, EventArgs.Empty);
                Unavailable(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Publishes an error listing each item received more than once; an item received 3 times
        /// shows RepeatedCount 3.
        /// </summary>
        private void ReportRepeatedItems(List<SyncTrackingItem> repeatedItems)
        {
            StringBuilder sb = new StringBuilder();

            var repeatCounts = repeatedItems.Select(i => new { i.ObjectNumber,  i.MethodNumber, RepeatedCount = i.ReceivedTimes.Count() }).ToList();

            sb.AppendFormat(Properties.Resources.String4, _connection.DeviceInfo.ToString(), _connection.DeviceInfo.InterfaceNo);

            sb.AppendLine(JsonConvert.SerializeObject(repeatCounts, Formatting.Indented));

            _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
            {
                Title = Properties.Resources.String3,
                Details = sb.ToString()
            });
        }

        /// <summary>
        /// Finishes a sync: it clears the syncing flag, releases the auditor, restarts outbound
        /// traffic, applies value correctors, assigns to all objects, plants periodics and re-arms
        /// reconnects. It never sets IsReady, which waits for the authenticator's verdict.
        /// </summary>
        private void Iota_SyncAuditor_Synchronized(object sender, SynchronizedEventArgs e)
        {
            if (e != null && e.RepeatedItems.Any())
            {
                ReportRepeatedItems(e.RepeatedItems);
            }

            lock (_padlock) this.IsSynchronizing = false;
            CleanupSyncAuditor();

            _mediator.StartOutbound();

            // Each corrector gets its own export lifetime, disposed right after it parses this
            // device.
            _valueCorrectors.ToList().ForEach(x =>
            {
                using (ExportLifetimeContext<IDeviceValuesAutoCorrectProvider> p = x.CreateExport())
                {
                    p.Value.Parse(this);
                }
            });
            AssignToAllObjectsCommand.Execute();

            IGarsanixEndpoint endpoint = _connection as IGarsanixEndpoint;
            // Each configured periodic is planted on the endpoint once values are in place.
            _syncItems.Periodics?.ToList().ForEach(endpoint.Plant);

            AddConnectedSubscription();

            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(Iota_SyncAuditor_Synchronized)}: sync complete, awaiting OEM verdict for {DeviceInfo?.DeviceHandle:X}");
            // A rejection that already arrived during the sync is raised again as Timeout and
            // Unavailable at completion.
            if (HasOemAuthenticationFailed())
            {
                Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(Iota_SyncAuditor_Synchronized)}: sync complete but OEM authentication failed for {DeviceInfo?.DeviceHandle:X}");
                Timeout(this, EventArgs.Empty);
                Unavailable(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Records the rejection and marks the device timed out and unavailable; this can arrive
        /// during or after a sync.
        /// </summary>
        private void DeviceAuthenticator_Unauthenticated(object sender, EventArgs e)
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(DeviceAuthenticator_Unauthenticated)}: OEM ID rejected for {DeviceInfo?.DeviceHandle:X}");
            lock (_padlock)
            {
                this.IsOemAuthenticationFailed = true;
                this.IsTimedout = true;
                this.IsUnavailable = true;
                this.IsReady = false;
            }
            Timeout(this, EventArgs.Empty);
            Unavailable(this, EventArgs.Empty);
        }

        /// <summary>
        /// The only place that sets IsReady to true; Completed is raised before Ready.
        /// </summary>
        private void DeviceAuthenticator_Authenticated(object sender, EventArgs e)
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDevice)}.{nameof(DeviceAuthenticator_Authenticated)}: OEM ID authenticated for {DeviceInfo?.DeviceHandle:X}");
            lock (_padlock)
            {
                this.IsOemAuthenticationFailed = false;
                this.IsTimedout = false;
                this.IsUnavailable = false;
                this.IsReady = true;
            }
            // Ready also releases callbacks queued by CallWhenReady.
            Completed(this, EventArgs.Empty);
            Ready(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives an empty builder when no journal has been set.
        /// </summary>
        public StringBuilder BuildReport()
        {
            return _journal == null ? new StringBuilder() : _journal.BuildReport();
        }

        /// <summary>
        /// Follows the same steps as Synchronize but skips the syncing check, since _synchronize
        /// removes this handler while a sync runs.
        /// </summary>
        void Connection_DeviceConnected(object sender, EventArgs e)
        {
            AddDisconnectedSubscription();
            MakeStartSyncing();
            System.Threading.Tasks.Task.Factory.StartNew(new Action(_synchronize));
        }
        #endregion

        /// <summary>
        /// Attaches the layer, then binds every entity to this connection and to the layout's input
        /// channel at the layer's channel number; Layout must be set and hold that index.
        /// </summary>
        public void Add(ILayerModelLayout layer)
        {
            lock (_padlock)
            {
                this._layersMediator.Attach(layer);

                layer.AllEntities.ToList().ForEach(i =>
                {
                    i.Device = _connection;
                    i.Channel = Layout.InputChannels[layer.ChannelNumber];
                });
            }
        }

        public void Remove(ILayerModelLayout layer)
        {
            lock (_padlock) this._layersMediator.Remove(layer);
        }

        /// <summary>
        /// Builds a new flush command per call, using the overlay flusher from the special
        /// entities.
        /// </summary>
        public void Clear(IInputChannel channel, int layerNumber)
        {
            FlushModuleLayerCommand clearer = new FlushModuleLayerCommand();
            clearer.Execute(channel, layerNumber, Layout, OverlayFlusher, _connection as IGarsanixEndpoint);
        }

        /// <summary>
        /// Reads bindings for the layer number and device channel under the lock, so a mediator
        /// swap cannot interleave.
        /// </summary>
        public ILayerSynchronisationAuditor Create(ILayerSyncInfo layer)
        {
            lock (_padlock)
            {
                LayerSyncAuditor auditor = new LayerSyncAuditor
                {
                    Bindings = _layersMediator.FetchInboundBindings(layer.LayerNumber, layer.DeviceChannelNo),
                    _endpoint = _connection as IGarsanixEndpoint,
                    LayerSyncInfo = layer,
                    FetchLayerCommand = FetchLayerCommand
                };

                return auditor;
            }
        }

        /// <summary>
        /// Rejects a null or empty target collection, then builds the same auditor as Create and
        /// adds the probe targets.
        /// </summary>
        public ILayerSynchronisationAuditor CreateProbe(ILayerSyncInfo layer, IReadOnlyCollection<LayerProbeTarget> targets)
        {
            if (targets == null || targets.Count == 0)
                throw new ArgumentException("A layer probe needs at least one target.", nameof(targets));

            LayerSyncAuditor auditor = (LayerSyncAuditor)Create(layer);
            auditor.ProbeTargets = targets;
            return auditor;
        }

        /// <summary>
        /// Replaces every communication dependency under the lock; each setter disposes what it
        /// replaces, and the commands use the given endpoint rather than the connection.
        /// </summary>
        internal void SetDeviceFields(IConnection connection, IGarsanixEndpoint garsanixEndpoint, GarsanixTrafficJournal journal,
                    SpecialEntitiesResult specials, IGarsanixConnectionMediator mediator, IGarsanixConnectionLayersMediator layersMediator,
                    IDeviceLayerSyncInfo syncItems, IFetchInputChannelLayerValuesCommand fetchCmd)
        {
            Console.WriteLine($"{nameof(PhysicalGarsanixDeviceFactory)}.SetDeviceComms {Thread.CurrentThread.ManagedThreadId} {connection.DeviceInfo.DeviceHandle:x} synchonising device {DateTime.UtcNow}");
            lock (_padlock)
            {
                SetConnection(connection);
                SetJournal(journal);
                SetMediator(mediator);
                SetLayersMediator(layersMediator);
                SetSyncItems(syncItems);

                FetchLayerCommand = fetchCmd;
                FetchLayerZeroCommand = new FetchLayerZeroValuesCommand(specials, garsanixEndpoint);
                AssignToAllObjectsCommand = new AssignToAllObjectsCommand(specials, garsanixEndpoint);
                OverlayFlusher = specials.OverlayFlusher;
            }
        }

        /// <summary>
        /// If the device is ready the action runs at once on the caller's thread, after the lock is
        /// released. Because Authenticated sets IsReady under the same lock and raises Ready only
        /// afterwards, a caller either sees IsReady true or is subscribed before Ready fires.
        /// </summary>
        public void CallWhenReady(Action action)
        {
            bool run = false;
            lock (_padlock)
            {
                if (this.IsReady)
                    run = true;
                else
                {
                    // Declared as null first so the lambda can refer to itself and unsubscribe.
                    EventHandler<EventArgs> act = null;
                    act = new EventHandler<EventArgs>((s, e) =>
                    {
                        // Unsubscribing before running makes the action run once, even if Ready is
                        // raised again.
                        this.Ready -= act;
                        action();
                    });
                    this.Ready += act;
                }
            }
            if (run)
                action();
        }

        /// <summary>
        /// Suppresses finalization after the managed cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void CleanupSyncAuditor()
        {
            // Takes the auditor and nulls the field in one atomic step, so when timeout and
            // completion overlap only one caller detaches and disposes it.
            SynchronisationAuditorProvider auditor = Interlocked.Exchange(ref this._syncAuditor, null);
            if (auditor != null)
            {
                auditor.ProgressChanged -= SyncAuditor_ProgressChanged;
                auditor.Synchronized -= Iota_SyncAuditor_Synchronized;
                auditor.TimedOut -= Iota_syncAuditor_TimedOut;
                auditor.Dispose();
            }
        }

        /// <summary>
        /// Senders other than WorstAlarm are ignored.
        /// </summary>
        internal void WorstAlarmFired(object sender)
        {
            if (sender is WorstAlarm a)
            {
                // The reason is the magnitude of the value and the severity follows these rules. A
                // value of 0 or -13 gives None. Values of -14 to 14 give Warning, for example 7 or
                // -3. Anything at 15 or above in magnitude is Error, for example -20 gives reason
                // 20 and Error.
                this.WorstAlarmReason = (WorstAlarmReason)Math.Abs(a.Value);
                if (a.Value == 0 || a.Value == -13)
                {
                    this.WorstAlarmSeverity = WorstAlarmSeverity.None;
                }
                else if (Math.Abs(a.Value) < 15)
                {
                    this.WorstAlarmSeverity = WorstAlarmSeverity.Warning;
                }
                else
                {
                    this.WorstAlarmSeverity = WorstAlarmSeverity.Error;
                }

                // The event is raised with the alarm as sender, not this device.
                WorstAlarmEvent(sender, new WorstAlarmEventArgs
                {
                    AlarmReason = this.WorstAlarmReason,
                    WorstAlarmSeverity = this.WorstAlarmSeverity
                });
            }
        }

        public bool CommenceFactoryReset()
        {
            // A reset is refused while the device is unavailable, syncing or awaiting firmware, or
            // when the connection is not an Garsanix endpoint.
            if ((this.IsUnavailable || this.IsSynchronizing) || RequiresFirmwareUpdate)
                return false;
            else
            {
                IGarsanixEndpoint endpoint = this.Connection as IGarsanixEndpoint;
                if (endpoint == null)
                    return false;
                else
                {
                    // Puts the device into the syncing state and raises Started before the reset
                    // command is sent.
                    MakeStartSyncing();

                    const short writecode = -17747; // default hard-coded write code
                    const uint createOverlayLId = 0x32; //50
                    endpoint.SetState(1, 11, createOverlayLId, 0, writecode);

                    // Waits 2 ms per layer-zero entity before syncing again; 150 such entities
                    // give 300 ms. The method returns true before that sync begins.
                    int delay = Layout.AllEntities.Count(i => i.LayerNumber == 0) * 2;
                    Task.Delay(delay).ContinueWith(i => _synchronize());

                    return true;
                }
            }
        }

        /// <summary>
        /// Counts a device that is still syncing as connected.
        /// </summary>
        public bool IsConnected()
        {
            lock (_padlock)
                return this.IsReady || this.IsSynchronizing;
        }
    }
}
