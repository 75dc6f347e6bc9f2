/*
 * Base view model for a drive module's input channel. It keeps the parent view model, the module
 * and the input's logical name, and tracks whether the input's device is unavailable. The
 * constructor seeds that state from the device and subscribes to its disconnect and ready events;
 * the handlers update it through the GUI invoker. Dispose removes both subscriptions once, and
 * subclasses can extend cleanup by overriding Dispose(bool) and can set IsGroupsContributing.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure;
using Prism.Mvvm;
using Daltetia.IO;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    internal abstract class InputChannelViewModelBase : BindableBase, IDisposable
    {
        readonly IDevice _device;
        bool _deviceUnavailable;
        bool _isGroupsContributing;
        bool _isDisposed;

        protected InputChannelViewModelBase(DriveModuleViewModelBase parent, DriveModule module,
            IDevice subject)
        {
            Parent = parent;
            Module = module;
            LogicalName = module.Input.LogicalName;
            _device = subject;
            _device.DeviceDisconnected += DeviceDisconnectedEvent;
            _device.Ready += DeviceOnlineEvent;
            // The state is seeded from the device so it is correct before any disconnect or ready
            // event arrives.
            DeviceUnavailable = _device.IsUnavailable;
        }

        public bool DeviceUnavailable
        {
            get => _deviceUnavailable;
            internal set => SetProperty(ref _deviceUnavailable, value);
        }

        public bool IsGroupsContributing
        {
            get => _isGroupsContributing;
            protected set => SetProperty(ref _isGroupsContributing, value);
        }

        public string LogicalName { get; }
        public DriveModule Module { get; }
        public DriveModuleViewModelBase Parent { get; }

        void DeviceDisconnectedEvent(object sender, DeviceDisconnectedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = true, true);
        }

        void DeviceOnlineEvent(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => DeviceUnavailable = false, true);
        }

        /// <summary>
        /// Overrides should call this base method so the device handlers are removed; the
        /// _isDisposed flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _device.DeviceDisconnected -= DeviceDisconnectedEvent;
                    _device.Ready -= DeviceOnlineEvent;
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalizer needs to run for this object, because cleanup
            // has already been done.
            GC.SuppressFinalize(this);
        }
    }
}
