/*
 * Per-output-channel view model. It mirrors the channel's device availability, selection state and
 * thumbnails for binding. When the subject has an IDevice, the constructor copies its current
 * availability and subscribes to disconnect and ready events. Those handlers set DeviceUnavailable
 * through SafeGuiInvoker.TryInvoke. Group selection and individual selection exclude each other.
 * Assigning a non-null GroupContext marks the channel group-selected and clears IsSelected.
 * Dispose unhooks the device events and disposes both thumbnails.
 */
using System;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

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
        // If the subject has no IDevice, _device stays null, no events are hooked, and
        // DeviceUnavailable stays false.
        if (subject.Device is IDevice device)
        {
            _device = device;
            _device.DeviceDisconnected += DeviceDisconnectedEvent;
            _device.Ready += DeviceOnlineEvent;
            DeviceUnavailable = _device.IsUnavailable;
        }
    }

    public int ChannelNo => Subject.ChannelNo;

    public bool DeviceUnavailable
    {
        get => _deviceUnavailable;
        internal set => SetProperty(ref _deviceUnavailable, value);
    }

    public bool IsFirst
    {
        get => _isFirst;
        internal set => SetProperty(ref _isFirst, value);
    }

    public bool IsLast
    {
        get => _isLast;
        internal set => SetProperty(ref _isLast, value);
    }

    public DriveModule Module { get; }

    public DriveModuleViewModelBase Parent { get; }

    public IOutputDspModel Subject { get; }

    private void DeviceDisconnectedEvent(object sender, DeviceDisconnectedEventArgs e)
    {
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true);
    }

    private void DeviceOnlineEvent(object sender, EventArgs e)
    {
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false);
    }

    public bool IsGroupSelected
    {
        get => _isGroupSelected;
        private set
        {
            SetProperty(ref _isGroupSelected, value);
            // Clearing group selection leaves IsSelected as it is. Only entering group selection
            // drops the individual selection.
            if (value && IsSelected)
            {
                IsSelected = false;
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
        }
    }

    public bool IsSelectable
    {
        get => _isSelectable;
        set => SetProperty(ref _isSelectable, value);
    }

    /// <summary>
    /// Write-only: null clears group selection, and any group sets it.
    /// </summary>
    public GroupViewModel GroupContext
    {
        set { IsGroupSelected = (value is not null); }
    }

    /// <summary>
    /// The old thumbnail is not disposed when it is replaced. Only the current one is disposed in
    /// Dispose.
    /// </summary>
    public OutputChannelEqThumbnailCurveViewModel EqThumbnail
    {
        get => _eqThumbnail;
        set => SetProperty(ref _eqThumbnail, value);
    }

    public OutputChannelXoverThumbnailCurveViewModel XoverThumbnail
    {
        get => _xoverThumbnail;
        set => SetProperty(ref _xoverThumbnail, value);
    }

    /// <summary>
    /// Unhooking events and disposing the thumbnails both happen only when a device was hooked in
    /// the constructor. Repeat calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                if (_device is not null)
                {
                    _device.DeviceDisconnected -= DeviceDisconnectedEvent;
                    _device.Ready -= DeviceOnlineEvent;
                    _eqThumbnail.DisposeOf();
                    _xoverThumbnail.DisposeOf();
                }
            }
            _isDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
