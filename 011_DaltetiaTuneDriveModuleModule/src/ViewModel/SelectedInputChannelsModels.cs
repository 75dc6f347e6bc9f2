/*
 * Wraps each selected input channel's title observer so that a bound Title follows the observer's
 * changes, and groups those channel view models into one row per device. A row owns its channels.
 * Disposing the row disposes each channel, which unhooks its handler before it releases the
 * observer export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// One selected input channel, named by its title observer, which it releases on Dispose.
    /// </summary>
    public sealed class SelectedInputChannelViewModel : BindableBase, IDisposable
    {
        private readonly ExportLifetimeContext<IInputChannelTitleObserver> _titleObserverExport;

        public SelectedInputChannelViewModel(ExportLifetimeContext<IInputChannelTitleObserver> titleObserverExport)
        {
            _titleObserverExport = titleObserverExport;
            // Every observer change is forwarded as a Title change notification, and the handler
            // stays attached until Dispose removes it.
            _titleObserverExport.Value.Changed += TitleObserver_Changed;
        }

        public string Title => _titleObserverExport.Value.Title;

        private void TitleObserver_Changed(object sender, EventArgs e) => RaisePropertyChanged(nameof(Title));

        public void Dispose()
        {
            // The handler is detached before the export is disposed, so the observer is still
            // reachable while unsubscribing and no later change reaches a released view model.
            _titleObserverExport.Value.Changed -= TitleObserver_Changed;
            _titleObserverExport.Dispose();
        }
    }

    /// <summary>
    /// A row of the multi-input selection summary: one device and its selected inputs.
    /// </summary>
    public abstract class DeviceSelectedInputChannelsModelbase : BindableBase, IDisposable
    {
        protected DeviceSelectedInputChannelsModelbase(object device, IReadOnlyList<SelectedInputChannelViewModel> channels)
        {
            Device = device;
            Channels = channels;
        }

        public object Device { get; }

        /// <summary>
        /// Yields null when Device is not an IDevice, so a row built for any other object shows no
        /// name.
        /// </summary>
        public string DeviceName => (Device as IDevice)?.DeviceInfo.DeviceName;

        public IReadOnlyList<SelectedInputChannelViewModel> Channels { get; }

        public void Dispose()
        {
            foreach (var channel in Channels) channel.Dispose();
        }
    }

    public sealed class PhysicalDeviceSelectedInputChannelsModel : DeviceSelectedInputChannelsModelbase
    {
        public PhysicalDeviceSelectedInputChannelsModel(object device, IReadOnlyList<SelectedInputChannelViewModel> channels)
            : base(device, channels)
        {
        }
    }

    public sealed class VirtualDeviceSelectedInputChannelsModel : DeviceSelectedInputChannelsModelbase
    {
        public VirtualDeviceSelectedInputChannelsModel(object device, IReadOnlyList<SelectedInputChannelViewModel> channels)
            : base(device, channels)
        {
        }
    }
}
