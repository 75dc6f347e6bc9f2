using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Prism.Events;

using Daltetia.IO.Virtual.Providers.Properties;
using DeviceArchitectureResolver = Daltetia.Host.Infrastructure.Providers.DeviceArchitectureResolver;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Simulated device backed by a per-instance <see cref="IDeviceModelLayout"/>.
    /// </summary>
    [Export(typeof(VirtualDevice))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("Virtual Device: {DeviceInfo.DeviceName} {DeviceInfo.OemModelName} (mod:{DeviceInfo.ModelNo} i/f:{DeviceInfo.InterfaceNo})")]
    internal sealed class VirtualDevice : IDevice, IDeviceOverlayable, IVirtualDevice, IDisposable
    {
        /// <summary>
        /// Reports connected exactly while IsReady is set, that is, between OnReady and the next
        /// OnUnavailable.
        /// </summary>
        public bool IsConnected() => IsReady;
        
        /// <summary>
        /// Guards IsReady, IsUnavailable and the Ready subscription made in CallWhenReady. Layer
        /// state uses _layersLock instead, so ready-state changes never wait on layer work.
        /// </summary>
        private readonly object _padlock = new object();
        /// <summary>
        /// Null until Init. OnReady starts meter noise only once this is set.
        /// </summary>
        private IDeviceModelLayout _layout;

        /// <summary>
        /// One-time synchronisation barrier — a layer becomes "synced" once it has been
        /// parsed against this device's entity bank (either eagerly, or via
        /// <see cref="VirtualLayerSyncAuditor"/>).
        /// </summary>
        private readonly HashSet<ILayerModelLayout> _synced = new HashSet<ILayerModelLayout>();

        /// <summary>
        /// Last-applied value per (channel, layer) per entity, captured at <see cref="Remove"/>.
        /// </summary>
        private readonly Dictionary<(int Channel, int Layer), Dictionary<(uint Object, uint Method), object>> _detachedValues =
            new Dictionary<(int Channel, int Layer), Dictionary<(uint Object, uint Method), object>>();

        /// <summary>
        /// Null until Init. Synchronise returns early without it, so a layer added before Init
        /// stays unsynced until an auditor calls Synchronise again.
        /// </summary>
        private IDeviceInfo _deviceInfo;
        private bool _isDisposed;
        /// <summary>
        /// At most one provider per ready period. It is created in OnReady, then disposed and
        /// cleared in OnUnavailable so the next OnReady can start a fresh one.
        /// </summary>
        private GenerateMeterNoiseProvider _noise;

        /// <summary>
        /// Layers currently bound to this device (dictionary used as a set keyed by reference identity).
        /// </summary>
        private readonly Dictionary<ILayerModelLayout, ILayerModelLayout> _layers = new Dictionary<ILayerModelLayout, ILayerModelLayout>();

        /// <summary>
        /// Channel/layer entity provider — applies preset values to entity instances on this device.
        /// </summary>
        private readonly Lazy<IInitialiseChannelLayerEntityProvider> _initChanLayerProvider;

        /// <summary>
        /// Meter-playback options passed to the meter noise provider.
        /// </summary>
        private readonly MeterEnvelopePlaybackSettings _playbackSettings;

        /// <summary>
        /// Meter envelope library passed to the meter noise provider.
        /// </summary>
        private readonly MeterEnvelopeLibrary _envelopeLibrary;

        /// <summary>
        /// Scheduler passed to the meter noise provider.
        /// </summary>
        private readonly MeterNoiseScheduler _noiseScheduler;

        /// <summary>
        /// The entity provider is imported as Shared, so every virtual device uses one instance,
        /// while the device itself is NonShared.
        /// </summary>
        [ImportingConstructor]
        public VirtualDevice([Import(RequiredCreationPolicy = CreationPolicy.Shared)] Lazy<IInitialiseChannelLayerEntityProvider> initChanLayerProvider,
            MeterEnvelopePlaybackSettings playbackSettings, MeterEnvelopeLibrary envelopeLibrary,
            MeterNoiseScheduler noiseScheduler)
        {
            this._initChanLayerProvider = initChanLayerProvider;
            this._playbackSettings = playbackSettings;
            this._envelopeLibrary = envelopeLibrary;
            this._noiseScheduler = noiseScheduler;
        }

        public IDeviceInfo DeviceInfo => this._deviceInfo;
        public event EventHandler<EventArgs> Ready;
        public event EventHandler<EventArgs> Unavailable;
        public event EventHandler<EventArgs> Terminated;
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
        public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;
        public bool IsReady { get; internal set; }
        public bool IsUnavailable { get; internal set; }
        public bool RequiresFirmwareUpdate => false;
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;
        public WorstAlarmReason WorstAlarmReason => default;

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public void OnReady()
        {
            lock (_padlock)
            {
                IsReady = true;
                IsUnavailable = false;
            }

            // Raised after _padlock is released, so handlers, including the one CallWhenReady
            // adds, do not run while the lock is held.
            Ready?.Invoke(this, EventArgs.Empty);
            // Meter noise runs only in debug mode or under a debugger. A repeated OnReady without
            // OnUnavailable keeps the existing provider.
            if (_noise == null && _layout != null
                && (Session.CurrentSessionConfiguration.IsDebugMode || Debugger.IsAttached))
            {
                _noise = new GenerateMeterNoiseProvider(_layout, _playbackSettings, _envelopeLibrary, _noiseScheduler);
                _noise.Start();
            }
        }

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public void OnUnavailable()
        {
            lock (_padlock)
            {
                IsUnavailable = true;
                IsReady = false;
            }

            Unavailable?.Invoke(this, EventArgs.Empty);
            // Stopped after the Unavailable handlers run. Clearing the field lets a later OnReady
            // start a new provider.
            _noise?.Dispose();
            _noise = null;
        }

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public void Terminate()
        {
            Terminated?.Invoke(this, EventArgs.Empty);
            CountlyAnalytics.DeviceConnection.VirtualDeviceRemoved(DeviceInfo);
        }

        /// <summary>
        /// Registers a layer for synchronisation.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public void Add(ILayerModelLayout layer)
        {
            lock (_layersLock)
            {
                // Dictionary.Add throws ArgumentException if this layer is already bound.
                _layers.Add(layer, layer);
                // Runs inside the same lock; Monitor is reentrant, so Synchronise taking
                // _layersLock again does not block.
                Synchronise(layer);
            }
        }

        /// <summary>
        /// Removes a layer from synchronisation.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public void Remove(ILayerModelLayout layer)
        {
            lock (_layersLock)
            {
                // Capture *before* dropping the layer so we don't need another reference afterwards.
                if (_synced.Remove(layer))
                    _detachedValues[(layer.ChannelNumber, layer.LayerNumber)] = Capture(layer);

                // Removing a layer that is not bound does nothing.
                _layers.Remove(layer);
            }
        }

        /// <summary>
        /// Creates a synchronisation auditor instance.
        /// </summary>
        /// <param name="syncInfo">The synchronisation information required by the auditor.</param>
        /// <returns>An instance of <see cref="ILayerSynchronisationAuditor"/>.</returns>
        public ILayerSynchronisationAuditor Create(ILayerSyncInfo syncInfo)
        {
            ILayerModelLayout layer;

            lock (_layersLock)
            {
                // First throws InvalidOperationException when no bound layer matches. If several
                // match, the first in enumeration order is used.
                layer = _layers.First(i => i.Key.LayerNumber == syncInfo.LayerNumber && i.Key.ChannelNumber == syncInfo.DeviceChannelNo).Value;
            }

            var auditor = new VirtualLayerSyncAuditor(_initChanLayerProvider);
            // Passing Synchronise routes the auditor through the once-only path, so restored
            // values are applied and an already synced layer is left untouched.
            auditor.Init(layer, DeviceInfo, Synchronise);
            return auditor;
        }

        /// <summary>
        /// Parses the layer's entity values and seeds the device — but only the first time.
        /// </summary>
        private void Synchronise(ILayerModelLayout layer)
        {
            lock (_layersLock)
            {
                // Before Init nothing is parsed and the layer is not marked synced, so a later
                // call can still seed it.
                if (_deviceInfo == null) return;
                // Skips unbound or already synced layers, so repeated auditor runs are harmless.
                if (!_layers.ContainsKey(layer) || _synced.Contains(layer)) return;

                _initChanLayerProvider.Value.Parse(_deviceInfo.ModelNo, _deviceInfo.InterfaceNo, layer.ChannelNumber, layer.LayerNumber,
                    layer.AllEntities);

                // Parse must run first so that captured values overwrite the defaults. The
                // snapshot is kept, so a later re-add restores it again unless Remove replaces it
                // or Clear drops it.
                if (_detachedValues.TryGetValue((layer.ChannelNumber, layer.LayerNumber), out var snapshot))
                    Restore(layer, snapshot);

                _synced.Add(layer);
            }
        }

        /// <summary>
        /// Null values are not stored, so those entities keep their parsed defaults on restore.
        /// Byte arrays are cloned so later writes to the entity's array leave the snapshot
        /// unchanged. Entities sharing an (ObjectNumber, MethodNumber) pair keep the last value.
        /// </summary>
        private static Dictionary<(uint, uint), object> Capture(ILayerModelLayout layer)
        {
            var snapshot = new Dictionary<(uint, uint), object>();
            foreach (var entity in layer.AllEntities)
            {
                var value = ValueProperty(entity)?.GetValue(entity);
                if (value != null)
                    snapshot[(entity.ObjectNumber, entity.MethodNumber)] =
                        value is byte[] bytes ? bytes.Clone() : value;
            }
            return snapshot;
        }

        private static void Restore(ILayerModelLayout layer, Dictionary<(uint, uint), object> values)
        {
            foreach (var entity in layer.AllEntities)
            {
                // Entities without a usable Value property, or with no snapshot entry, keep the
                // value Parse gave them.
                var property = ValueProperty(entity);
                if (property != null && values.TryGetValue((entity.ObjectNumber, entity.MethodNumber), out var value))
                    property.SetValue(entity, value);
            }
        }

        /// <summary>
        /// Returns the entity's public, readable and writable, non-indexed <c>Value</c> property, or null.
        /// </summary>
        private static PropertyInfo ValueProperty(EntityBase entity)
        {
            // GetProperty throws AmbiguousMatchException if the type has more than one public
            // Value, for example one hiding a base member.
            var property = entity.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
            return property != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                ? property
                : null;
        }

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public IDeviceModelLayout Layout => _layout;

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public IConnection Connection { get; internal set; }

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public Guid DeviceId { get; internal set; }

        /// <summary>
        /// Binds a per-instance layout and device info to this device.
        /// </summary>
        public void Init(IDeviceModelLayout layout, IDeviceInfo deviceInfo)
        {
            // Replacing the info later does not re-sync layers that are already marked synced.
            _layout = layout;
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public void Clear(IInputChannel channel, int layerNumber)
        {
            // A null channel is ignored.
            if (channel == null) return;

            lock (_layersLock)
            {
                // Once the snapshot is dropped, the next Synchronise of this channel and layer
                // applies defaults only. Bound layers are re-parsed here even if synced; _synced
                // is not changed.
                _detachedValues.Remove((channel.DeviceChannelNo, layerNumber));

                // re-seed only the layers bound to that input channel & requested layer number
                foreach (var layer in _layers.Keys.Where(l => l.ChannelNumber == channel.DeviceChannelNo && l.LayerNumber == layerNumber))
                    _initChanLayerProvider.Value.Parse(DeviceInfo.ModelNo, DeviceInfo.InterfaceNo, layer.ChannelNumber, layer.LayerNumber, layer.AllEntities);
            }
        }

        /// <summary>
        /// Guards _layers, _synced and _detachedValues.
        /// </summary>
        private readonly object _layersLock = new object();

        /// <summary>
        /// Part of the <see cref="IDevice"/> contract.
        /// </summary>
        public void CallWhenReady(Action action)
        {
            bool ready;

            lock (_padlock)
            {
                // The check and the subscription share OnReady's lock. Either the flag is already
                // set, or the handler is in place before Ready can fire, so the action is never
                // missed.
                ready = IsReady;
                if (!ready)
                {
                    EventHandler<EventArgs> handler = null;
                    // Unsubscribes itself before running, so the action runs once even if Ready
                    // fires again.
                    handler = (_, _) =>
                    {
                        Ready -= handler;
                        action();
                    };
                    Ready += handler;
                }
            }

            // Runs outside the lock when the device is already ready.
            if (ready) action();
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (_isDisposed) return;
            _isDisposed = true;
            if (disposing)
            {
                _noise?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
