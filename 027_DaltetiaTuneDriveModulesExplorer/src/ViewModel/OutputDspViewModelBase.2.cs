/*
 * Base view model for one output channel's DSP settings. It wraps the channel model, its parent
 * drive module view model and the device, and exposes bindable state for channel position,
 * selection, grouping and EQ and crossover thumbnails. When the subject's device is an IDevice,
 * disconnect and ready events flip DeviceUnavailable on the GUI thread. Dispose detaches those
 * handlers and releases the thumbnails.
 */
using System;
using System.Windows.Controls;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    internal abstract class OutputDspViewModelBase : BindableBase, IChannelSelectable, IDisposable
    {
        private readonly IDevice _device;
        private bool _deviceUnavailable;
        private bool _isFirst;
        private bool _isLast;
        private bool _isGroupSelected;
        private bool _isSelected;
        private bool _isSelectable;
        private OutputChannelEqThumbnailCurveViewModel _eqThumbnail;
        private OutputChannelXoverThumbnailCurveViewModel _xoverThumbnail;
        private bool _isDisposed;

        protected OutputDspViewModelBase(DriveModuleViewModelBase parent, DriveModule module, IOutputDspModel subject)
        {
            Parent = parent;
            Module = module;
            Subject = subject;

            // Only a subject whose Device is an IDevice gets event subscriptions; otherwise
            // _device stays null, DeviceUnavailable stays false and Dispose skips the cleanup
            // branch.
            if (subject.Device is IDevice d)
            {
                _device = d;
                _device.DeviceDisconnected += DeviceDisconnectedEvent;
                _device.Ready += DeviceOnlineEvent;
                // Seeds the flag from the device's current state, since the events only report
                // later changes.
                DeviceUnavailable = _device.IsUnavailable;                
            }
        }

        public int ChannelNo => Subject.ChannelNo;
        public bool DeviceUnavailable { get => _deviceUnavailable; internal set => SetProperty(ref _deviceUnavailable, value); }
        public bool IsFirst { get => _isFirst; internal set => SetProperty(ref _isFirst, value); }
        public bool IsLast { get => _isLast; internal set => SetProperty(ref _isLast, value); }
        public DriveModule Module { get; }
        public DriveModuleViewModelBase Parent { get; }
        public IOutputDspModel Subject { get; }

        /// <summary>
        /// The setter raises property change notifications, so the update is routed through
        /// SafeGuiInvoker rather than set directly from the event.
        /// </summary>
        private void DeviceDisconnectedEvent(object sender, DeviceDisconnectedEventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);

        private void DeviceOnlineEvent(object sender, EventArgs e) =>
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false, true);

        public bool IsGroupSelected
        {
            get => _isGroupSelected;
            private set 
            { 
                SetProperty(ref _isGroupSelected, value);
                // Joining a group clears individual selection, so a channel is never both
                // group-selected and selected; leaving a group does not restore IsSelected.
                if (value && IsSelected)
                    IsSelected = false;
            }
        }
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        public bool IsSelectable { get => _isSelectable; set => SetProperty(ref _isSelectable, value); }
        /// <summary>
        /// Write-only: any non-null group marks the channel group-selected, and null clears it.
        /// </summary>
        public GroupViewModel GroupContext { set => IsGroupSelected = value != null; }
        public OutputChannelEqThumbnailCurveViewModel EqThumbnail { get => _eqThumbnail; set => SetProperty(ref _eqThumbnail, value); }
        public OutputChannelXoverThumbnailCurveViewModel XoverThumbnail { get => _xoverThumbnail; set => SetProperty(ref _xoverThumbnail, value); }

        #region IDispose

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // The thumbnails are released only inside this branch, so they are disposed
                    // only when a device was attached.
                    if (_device != null)
                    {
                        _device.DeviceDisconnected -= DeviceDisconnectedEvent;
                        _device.Ready -= DeviceOnlineEvent;
                        _eqThumbnail.DisposeOf();
                        _xoverThumbnail.DisposeOf();
                    }
                }
                // Set even when disposing is false, so any later call does nothing.
                _isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
