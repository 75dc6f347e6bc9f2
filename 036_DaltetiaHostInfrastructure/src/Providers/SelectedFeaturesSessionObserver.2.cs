/*
 * Holds the current selection (device, drive module and its input or output channel) as set by
 * event-aggregator events, and clears it when the selected module or device disappears. The
 * constructor subscribes to module removal on both the virtual and physical observers and to six
 * selection events. Watching virtual device termination needs a separate call to Init with the
 * device supervisors. Handlers write the properties inside SyncObject, which readers can also lock
 * to read several of them as one consistent set. Dispose detaches the handlers it was given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(SelectedFeaturesSessionObserver))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SelectedFeaturesSessionObserver: IDisposable
    {
        #region Fields
        private readonly DriveModulesObserverProvider _modulesObserver;
        private readonly IEventAggregator _eva;
        private readonly NoDevicesSelectedEvent _noDeviceSelectedEvent;
        private readonly NoDriveModuleSelectionEvent _noChannelSelectedEvent;
        private readonly InputChannelSelectedEvent _intputChannelSelectedEvent;
        private readonly OutputChannelSelectedEvent _outputChannelSelectedEvent;
        private bool _isDisposed;
        private readonly DeviceSelectedEvent _deviceSelectedEvent;
        private readonly MultipleDevicesSelectedEvent _multipleDevicesSelectedEvent;
        #endregion

        #region Constructors
        [ImportingConstructor]
        public SelectedFeaturesSessionObserver(IEventAggregator eva, DriveModulesObserverProvider modulesObserver)
        {
            // Created before any subscription, so handlers that lock it never see it unset during
            // construction.
            SyncObject = new();
            
            _modulesObserver = modulesObserver;
            // Both removal sources use the same check: the selection is cleared only when the
            // removed module is the selected one.
            _modulesObserver.Virtual.ModuleRemoved += VirtualOnModuleRemoved;
            _modulesObserver.Physical.ModuleRemoved += PhysicalOnModuleRemoved;

            _eva = eva;
            _noDeviceSelectedEvent = _eva.GetEvent<NoDevicesSelectedEvent>();
            _noDeviceSelectedEvent.Subscribe(NoDeviceSelected);
            _deviceSelectedEvent = _eva.GetEvent<DeviceSelectedEvent>();
            _deviceSelectedEvent.Subscribe(DeviceSelected);
            _multipleDevicesSelectedEvent = _eva.GetEvent<MultipleDevicesSelectedEvent>();
            _multipleDevicesSelectedEvent.Subscribe(MultipleDevicesSelected);
            _noChannelSelectedEvent = _eva.GetEvent<NoDriveModuleSelectionEvent>();
            _noChannelSelectedEvent.Subscribe(NoChannelSelected);
            _intputChannelSelectedEvent = _eva.GetEvent<InputChannelSelectedEvent>();
            // Both channel events use the name ChannelSelected; the payload type decides which
            // overload each event calls.
            _intputChannelSelectedEvent.Subscribe(ChannelSelected);
            _outputChannelSelectedEvent = _eva.GetEvent<OutputChannelSelectedEvent>();
            _outputChannelSelectedEvent.Subscribe(ChannelSelected);

        }
        #endregion

        #region Internals
        /// <summary>
        /// Leaves every field at its default: no subscriptions are made and SyncObject stays null.
        /// </summary>
        internal SelectedFeaturesSessionObserver()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets currently selected module
        /// </summary>
        public DriveModule? SelectedModule { get; private set; }
        /// <summary>
        /// Gets currently selected channel of the selected module
        /// </summary>
        public IOutputDspModel? SelectedOutputChannel { get; private set; }

        public IInputChannel? SelectedInputChannel { get; private set; }
        public bool IsSelected { get; private set; }
        /// <summary>
        /// Exposed so callers can lock it and read flags and selected objects together without a
        /// handler changing them halfway.
        /// </summary>
        public object SyncObject { get; }

        public bool IsInputChannelSelected { get; private set; }

        public bool IsOutputChannelSelected { get; private set; }

        public IDevice? SelectedDevice{ get; private set; }

        public bool IsDeviceSelected { get; private set; }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Clears only the device selection; module and channel selection are left as they are.
        /// </summary>
        private void NoDeviceSelected()
        {
            SelectedDevice = null;
            IsDeviceSelected = false;
        }

        /// <summary>
        /// A terminated device clears the module selection when the selected module came from that
        /// device, and the device selection when it is that device.
        /// </summary>
        private void Virtual_TerminateDevice(object? sender, TerminateDeviceEventArgs e)
        {
            lock (SyncObject)
            {
                if (SelectedModule?.SourceDevice == e.Device)
                {
                    ClearSelectedModule();
                }

                if (SelectedDevice == e.Device)
                {
                    SelectedDevice = null;
                    IsDeviceSelected = false;
                }
            }
        }

        /// <summary>
        /// Separate from construction; each call adds another handler to TerminateDevice.
        /// </summary>
        internal void Init(AttachedDeviceSupervisors supervisors)
        {
            supervisors.Virtual.TerminateDevice += Virtual_TerminateDevice;
        }

        private void DeviceSelected(IDevice device)
        {
            lock (SyncObject)
            {
                SelectedDevice = device;
                IsDeviceSelected = true;
            }
        }

        private void MultipleDevicesSelected(List<IDevice> devices)
        {
            // NoChannelSelected takes the lock and resets the module and flags;
            // ClearSelectedModule then also clears both selected channels.
            NoChannelSelected();
            ClearSelectedModule();

            lock (SyncObject)
            {
                SelectedDevice = null;
                IsDeviceSelected = false;
            }
        }

        /// <summary>
        /// Output selection: the module and channel come from the payload, the input channel is
        /// cleared, and the flags mark an output selection.
        /// </summary>
        private void ChannelSelected(OutputChannelSelectedEventPayload p)
        {
            lock (SyncObject)
            {
                SelectedModule = p.Module;
                SelectedOutputChannel = p.Channel;
                SelectedInputChannel = null;
                IsSelected = true;
                IsInputChannelSelected = false;
                IsOutputChannelSelected = true;
            }
        }

        private void ChannelSelected(InputChannelSelectedEventPayload p)
        {
            lock (SyncObject)
            {
                SelectedModule = p.Module;
                SelectedOutputChannel = null;
                // The input channel is taken from the module's Input rather than from a channel
                // field in the payload.
                SelectedInputChannel = p.Module.Input;
                IsSelected = true;
                IsInputChannelSelected = true;
                IsOutputChannelSelected = false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets the module and the flags but leaves SelectedInputChannel and
        /// SelectedOutputChannel at their last values.
        /// </summary>
        private void NoChannelSelected()
        {
            lock (SyncObject)
            {
                SelectedModule = null;
                IsSelected = false;
                IsInputChannelSelected = false;
                IsOutputChannelSelected = false;
            }
        }

        /// <summary>
        /// Takes no lock itself; the removal and termination handlers call it while holding
        /// SyncObject.
        /// </summary>
        private void ClearSelectedModule()
        {
            SelectedModule = null;
            IsSelected = false;
            IsInputChannelSelected = false;
            IsOutputChannelSelected = false;
            SelectedInputChannel = null;
            SelectedOutputChannel = null;
        }

        private void PhysicalOnModuleRemoved(
            object? sender,
            DriveModuleRemovedEventArgs e)
        {
            lock (SyncObject)
            {
                if (SelectedModule == e.Module)
                {
                    ClearSelectedModule();
                }
            }
        }

        private void VirtualOnModuleRemoved(
            object? sender,
            DriveModuleRemovedEventArgs e)
        {
            lock (SyncObject)
            {
                if (SelectedModule == e.Module)
                {
                    ClearSelectedModule();
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// _isDisposed turns repeated calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _modulesObserver.Virtual.ModuleRemoved -= VirtualOnModuleRemoved;
                    _modulesObserver.Physical.ModuleRemoved -= PhysicalOnModuleRemoved;
                    _multipleDevicesSelectedEvent.Unsubscribe(MultipleDevicesSelected);
                    _noChannelSelectedEvent.Unsubscribe(NoChannelSelected);
                    // Each Unsubscribe names the same overload that its event subscribed in the
                    // constructor, so the handler passed in matches the one stored by Subscribe.
                    _intputChannelSelectedEvent.Unsubscribe(ChannelSelected);
                    _outputChannelSelectedEvent.Unsubscribe(ChannelSelected);
                    _deviceSelectedEvent.Unsubscribe(DeviceSelected);
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
