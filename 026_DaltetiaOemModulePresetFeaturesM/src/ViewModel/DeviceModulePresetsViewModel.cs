/*
 * Shows one device and its module view models in a WPF list. Init binds a device and a set of
 * module lifetime contexts, fills a lock-guarded observable collection exposed through a
 * collection view, and subscribes to the device's name so DeviceName change notifications reach
 * the UI thread. The display properties read Subject, so Init must run before they are bound.
 * Dispose releases the module contexts and the subscription.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Resources;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// NonShared creation gives every MEF import its own instance, so each device gets a separate
    /// view model.
    /// </summary>
    [Export(typeof(DeviceModulePresetsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceModulePresetsViewModel : BindableBase, IDisposable
    {
        private IDevice _subject;
        private IEnumerable<ExportLifetimeContext<DriveModuleViewModel>> _modulesLtcs;
        private bool isDisposed;

        // For UI updates
        private readonly ObservableCollection<DriveModuleViewModel> _items;
        private readonly ICollectionView _itemsView;
        private readonly object _itemsLock;

        public DeviceModulePresetsViewModel()
        {
            // The lock must exist before the collection is registered with WPF, because the same
            // lock guards the edits made in Init.
            _itemsLock = new object();

            _items = new ObservableCollection<DriveModuleViewModel>();

            // Enable cross-thread access to the locked list
            SafeGuiInvoker.TryInvoke(() =>
            {
                // Once registered, WPF bindings take _itemsLock before reading _items, so Init can
                // replace items from a non-UI thread.
                BindingOperations.EnableCollectionSynchronization(_items, _itemsLock);
            }, true);

            _itemsView = CollectionViewSource.GetDefaultView(_items);
        }

        public ICollectionView Modules => _itemsView;

        public string DeviceName
        {
            // This throws a NullReferenceException if read before Init has set the subject.
            get => Subject.Layout.DeviceName.Value;
        }

        public string ModelName
        {
            get => Subject.DeviceInfo.OemModelName;
        }

        public string DeviceKindIcon
        {
            get => Subject is IVirtualDevice ? "Hubot" : "Location";
        }
 
        public string DeviceKindIconColor
        {
            get => Subject is IVirtualDevice ? "Yellow" : "LightGreen";
        }

        public string DeviceServerIcon
        {
            get => Subject is IVirtualDevice ? "Box" : "Server";
        }
 
        public IDevice Subject
        {
            get => _subject;
        }

        #region Commands

        public ICommand LocateCommand
        {
            get
            {
                // Each read of the property builds a new command, and nothing happens if no
                // subject is set.
                return new DelegateCommand(() =>
                {
                    if (Subject != null)
                    {
                        var wnk = Subject.Layout.UncategorizedEntities.OfType<Data.Wink>().FirstOrDefault();

                        if (wnk != null)
                        {
                            // Sets the first Wink entity to true and then back to false, so it
                            // ends false. Nothing happens if the layout has no Wink.
                            wnk.Value = true;
                            wnk.Value = false;
                        }
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// device must not be null, because the subscription below dereferences it. Calling Init
        /// again unsubscribes the old device and disposes its contexts before taking the new ones.
        /// </summary>
        public void Init(IDevice device, IEnumerable<ExportLifetimeContext<DriveModuleViewModel>> modulesLtcs)
        {
            if (_subject != null)
            {
                _subject.Layout.DeviceName.PropertyChanged -= DeviceNameChanged;
            }

            _subject = device;

            if (_modulesLtcs != null)
            {
                _modulesLtcs.ToList().ForEach(i => i.DisposeOf());
            }

            _modulesLtcs = modulesLtcs;

            lock (_itemsLock)
            {
                // The earlier module view models are removed, so a second Init shows only the new
                // ones.
                _items.Clear();
                // Each context's Value is the view model that is shown, and the disposed contexts'
                // view models are cleared first.
                _items.AddRange(modulesLtcs.Select(i => i.Value));
            }

            _subject.Layout.DeviceName.PropertyChanged += DeviceNameChanged;
        }

        // Event handler for the DeviceName property change
        private void DeviceNameChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raises the notification on the UI thread. Without a current Application or
            // dispatcher, no notification is raised.
            Application.Current?.Dispatcher?.Invoke(() => 
            {
                RaisePropertyChanged("DeviceName");
            });
        }

        private void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing, so contexts are not disposed twice.
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (_modulesLtcs != null)
                    {
                        _modulesLtcs.ToList().ForEach(i => i.DisposeOf());
                    }

                    if (_subject != null)
                    {
                        _subject.Layout.DeviceName.PropertyChanged -= DeviceNameChanged;
                    }
                }

                isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
