/*
 * Holds the session's current selection of device, drive module and input or output channel. The
 * selection is updated from aggregator selection events. It is cleared when the selected module is
 * removed or, after Init, when the virtual supervisor terminates the selected device. Most
 * handlers change the state under SyncObject. SyncObject is public, so readers can take the same
 * lock to read several properties consistently. The part is shared, so all importers see one
 * instance.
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
    public sealed class SelectedFeaturesSessionObserver : IDisposable
    {
        private readonly DriveModulesObserverProvider _modulesObserver;

        [ImportingConstructor]
        public SelectedFeaturesSessionObserver(IEventAggregator eva, DriveModulesObserverProvider modulesObserver)
        {
            SyncObject = new object();
            _modulesObserver = modulesObserver;
            // Removal of a module from either the virtual or the physical observer clears the
            // selection if that module was selected.
            _modulesObserver.Virtual.ModuleRemoved += Virtual_ModuleRemoved;
            _modulesObserver.Physical.ModuleRemoved += Physical_ModuleRemoved;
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
            // The input and output events are handled by ChannelSelected overloads, which are
            // chosen by payload type.
            _intputChannelSelectedEvent.Subscribe(ChannelSelected);
            _outputChannelSelectedEvent = _eva.GetEvent<OutputChannelSelectedEvent>();
            _outputChannelSelectedEvent.Subscribe(ChannelSelected);
        }

        /// <summary>
        /// Subscribes to nothing and leaves SyncObject and every event field null.
        /// </summary>
        internal SelectedFeaturesSessionObserver()
        {
        }

        /// <summary>
        /// Clears only the device; the module and channel selection stay as they were.
        /// </summary>
        private void NoDeviceSelected()
        {
            SelectedDevice = null;
            IsDeviceSelected = false;
        }

        /// <summary>
        /// Both checks run, so one termination can clear the module selection, when its source
        /// device is the terminated one, and also the device selection.
        /// </summary>
        private void Virtual_TerminateDevice(object sender, TerminateDeviceEventArgs e)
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
        /// Until this is called, termination of a virtual device does not touch the selection.
        /// </summary>
        internal void Init(AttachedDeviceSupervisors supervisors)
        {
            supervisors.Virtual.TerminateDevice += Virtual_TerminateDevice;
        }

        public DriveModule SelectedModule { get; private set; }

        public IOutputDspModel SelectedOutputChannel { get; private set; }

        public IInputChannel SelectedInputChannel { get; private set; }

        /// <summary>
        /// True only while an input or output channel is selected.
        /// </summary>
        public Boolean IsSelected { get; private set; }

        public Object SyncObject { get; }

        public Boolean IsInputChannelSelected { get; private set; }

        public Boolean IsOutputChannelSelected { get; private set; }
        
        public IDevice SelectedDevice { get; private set; }
        
        public Boolean IsDeviceSelected { get; private set; }

        /// <summary>
        /// Sets only the device; any channel selection is kept.
        /// </summary>
        private void DeviceSelected(IDevice device)
        {
            lock (SyncObject)
            {
                SelectedDevice = device;
                IsDeviceSelected = true;
            }
        }

        /// <summary>
        /// First clears the module and its flags, then both channels, then the device. Only
        /// NoChannelSelected and the final block take the lock.
        /// </summary>
        private void MultipleDevicesSelected(List<IDevice> devices)
        {
            NoChannelSelected();
            ClearSelectedModule();
            
            lock (SyncObject)
            {
                SelectedDevice = null;
                IsDeviceSelected = false;
            }
        }

        /// <summary>
        /// An output selection replaces an input one: the input channel is nulled and only the
        /// output flag is set.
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
                // The input channel comes from the module, not from the payload.
                SelectedInputChannel = p.Module.Input;
                IsSelected = true;
                IsInputChannelSelected = true;
                IsOutputChannelSelected = false;
            }
        }

        /// <summary>
        /// Leaves SelectedInputChannel and SelectedOutputChannel as they were. ClearSelectedModule
        /// is the path that also nulls them.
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
        /// Takes no lock itself. The removal and termination handlers call it while already holding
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

        /// <summary>
        /// Compares references, so only the exact selected module instance clears the selection.
        /// </summary>
        private void Physical_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e)
        {
            lock (SyncObject)
            {
                if (SelectedModule == e.Module)
                {
                    ClearSelectedModule();
                }
            }
        }

        private void Virtual_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e)
        {
            lock (SyncObject)
            {
                if (SelectedModule == e.Module)
                {
                    ClearSelectedModule();
                }
            }
        }

        private Boolean _isDisposed = false;
        private readonly IEventAggregator _eva;
        private readonly NoDevicesSelectedEvent _noDeviceSelectedEvent;
        private readonly NoDriveModuleSelectionEvent _noChannelSelectedEvent;
        private readonly InputChannelSelectedEvent _intputChannelSelectedEvent;
        private readonly OutputChannelSelectedEvent _outputChannelSelectedEvent;
        private readonly DeviceSelectedEvent _deviceSelectedEvent;
        private readonly MultipleDevicesSelectedEvent _multipleDevicesSelectedEvent;

        /// <summary>
        /// Repeat calls do nothing. Unsubscribing happens only on an explicit Dispose call.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (_isDisposed)
                return;
            if (disposing)
            {
                _modulesObserver.Virtual.ModuleRemoved -= Virtual_ModuleRemoved;
                _modulesObserver.Physical.ModuleRemoved -= Physical_ModuleRemoved;
                _multipleDevicesSelectedEvent.Unsubscribe(MultipleDevicesSelected);
                _noChannelSelectedEvent.Unsubscribe(NoChannelSelected);
                _intputChannelSelectedEvent.Unsubscribe(ChannelSelected);
                _outputChannelSelectedEvent.Unsubscribe(ChannelSelected);
                _deviceSelectedEvent.Unsubscribe(DeviceSelected);
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
