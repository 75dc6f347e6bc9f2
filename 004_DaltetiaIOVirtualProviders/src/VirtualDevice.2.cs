/*
 * Represents a device with no hardware behind it, exported through MEF as a new instance for each
 * import. Init supplies its layout and device information. OnReady and OnUnavailable set the two
 * status flags to opposite values before raising their events. Terminate raises Terminated and
 * then reports the removal to analytics. Callers register layer layouts with Add, and Create later
 * finds one by layer and channel number to build a sync auditor that shares the injected
 * initialisation provider.
 */
using Daltetia.Data;
using Daltetia.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.IO.Virtual.Providers
{
    [DebuggerDisplay("Virtual Device: {DeviceInfo.DeviceName} {DeviceInfo.OemModelName} (mod:{DeviceInfo.ModelNo} i/f:{DeviceInfo.InterfaceNo})")]
    [Export(typeof(VirtualDevice))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class VirtualDevice : IDevice, IDeviceOverlayable, IVirtualDevice
    {
        IDeviceModelLayout _layout;
        IDeviceInfo _deviceInfo;
        /// <summary>
        /// Keyed by the layer itself, so Add throws ArgumentException for a layer already added,
        /// and Remove ignores a layer that was never added.
        /// </summary>
        readonly Dictionary<ILayerModelLayout,ILayerModelLayout> _layers;
        readonly Lazy<IInitialiseChannelLayerEntityProvider> _initChanLayerProvider;

        public bool IsConnected() => IsReady;

        [ImportingConstructor]
        public VirtualDevice([Import(RequiredCreationPolicy = CreationPolicy.Shared)]Lazy<IInitialiseChannelLayerEntityProvider> initChanLayerProvider)
        {
            _layers = new Dictionary<ILayerModelLayout,ILayerModelLayout>();
            _initChanLayerProvider = initChanLayerProvider;
        }

        public IDeviceInfo DeviceInfo => _deviceInfo;
        public bool IsReady { get; internal set; }
        public bool IsUnavailable { get; internal set; }
        public bool RequiresFirmwareUpdate => false;
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;
        public WorstAlarmReason WorstAlarmReason => WorstAlarmReason.None;
        public event EventHandler<EventArgs> Ready;
        public event EventHandler<EventArgs> Unavailable;
        public event EventHandler<EventArgs> Terminated;
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
        public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

        public void OnReady()
        {
            IsReady = true;
            IsUnavailable = false;
            Ready?.Invoke(this, EventArgs.Empty);
        }

        public void OnUnavailable()
        {
            IsUnavailable = true;
            IsReady = false;
            Unavailable?.Invoke(this, EventArgs.Empty);
        }

        public void Terminate()
        {
            Terminated?.Invoke(this, EventArgs.Empty);
            CountlyAnalytics.DeviceConnection.VirtualDeviceRemoved(DeviceInfo);
        }

        public void Add(ILayerModelLayout layer)
        {
            _layers.Add(layer, layer);
        }

        public void Remove(ILayerModelLayout layer)
        {
            _layers.Remove(layer);
        }

        public ILayerSynchronisationAuditor Create(ILayerSyncInfo syncInfo)
        {
            // First throws InvalidOperationException when no registered layer matches both
            // numbers; if several match, the first in dictionary enumeration order is used.
            var layer = _layers.First(i => i.Key.LayerNumber == syncInfo.LayerNumber && i.Key.ChannelNumber == syncInfo.DeviceChannelNo);
            var auditor = new VirtualLayerSyncAuditor(_initChanLayerProvider);
            auditor.Init(layer.Value, DeviceInfo);
            return auditor;
        }

        public IDeviceModelLayout Layout => _layout;
        public IConnection Connection { get; internal set; }
        public Guid DeviceId { get; internal set; }

        /// <summary>
        /// Until this runs, DeviceInfo and Layout return null, so Create and Terminate would pass
        /// null device info.
        /// </summary>
        public void Init(IDeviceModelLayout layout, IDeviceInfo deviceInfo)
        {
            _layout = layout;
            _deviceInfo = deviceInfo;
        }

        public void Clear(IInputChannel channel, int layerNumber)
        {
        }

        /// <summary>
        /// Runs the action at once on the calling thread, whatever IsReady holds.
        /// </summary>
        public void CallWhenReady(Action action)
        {
            action.Invoke();
        }
    }
}
