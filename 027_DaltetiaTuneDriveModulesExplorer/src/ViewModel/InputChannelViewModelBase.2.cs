/*
 * Base for input-channel view models that mirror a device's availability into a bindable
 * DeviceUnavailable flag. The constructor reads the device's current state and subscribes to its
 * disconnect and ready events. Each handler routes its flag update through SafeGuiInvoker. Dispose
 * detaches both handlers once.
 */
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using System;
using System.Windows;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

internal abstract class InputChannelViewModelBase : BindableBase, IDisposable {
    private readonly IDevice _device;
    private bool           _deviceUnavailable;
    private bool           _isGroupsContributing;

    protected InputChannelViewModelBase(DriveModuleViewModelBase parent, DriveModule module, IDevice subject) {
        Parent                        =  parent;
        Module                        =  module;
        LogicalName                   =  module.Input.LogicalName;
        _device                       =  subject;
        _device.DeviceDisconnected    += DeviceDisconnectedEvent;
        _device.Ready                 += DeviceOnlineEvent;
        // Seeds the flag from the device so bindings are correct before any event fires.
        DeviceUnavailable             =  _device.IsUnavailable;
    }

    public bool DeviceUnavailable {
        get => _deviceUnavailable;
        internal set => SetProperty(ref _deviceUnavailable, value);
    }

    public bool IsGroupsContributing {
        get => _isGroupsContributing;
        protected set => SetProperty(ref _isGroupsContributing, value);
    }
    public string LogicalName { get; }

    public DriveModule Module { get; }

    public DriveModuleViewModelBase Parent { get; }

    private void DeviceDisconnectedEvent(object? sender, DeviceDisconnectedEventArgs e) {
        // SetProperty raises change notification only when the value actually differs, so repeated
        // disconnect events notify once.
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);
    }

    private void DeviceOnlineEvent(object? sender, EventArgs e) {
        SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false, true);
    }

    #region IDisposable Pattern

    private bool _isDisposed;

    protected virtual void Dispose(bool disposing) {
        // Repeat calls are no-ops, so the handlers are removed at most once.
        if (_isDisposed) return;

        // Until this runs, the device's event lists hold references to this instance.
        if (disposing) {
            _device.DeviceDisconnected -= DeviceDisconnectedEvent;
            _device.Ready              -= DeviceOnlineEvent;
        }

        _isDisposed = true;
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

}
