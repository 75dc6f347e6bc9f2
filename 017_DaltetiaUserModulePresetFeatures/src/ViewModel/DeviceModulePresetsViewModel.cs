/*
 * Holds the view state for one device: its module view models as a bindable collection, its name
 * and model, icon strings chosen by whether the device is virtual, and a locate command. Init must
 * run before any device-based property is read. Init disposes the previous module export contexts,
 * refills the list under a lock that WPF shares through collection synchronization, and moves the
 * device-name subscription to the new device. Dispose releases the contexts and removes that
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Prism.Mvvm;
using Daltetia.Data;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using System.Windows;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    internal sealed class DeviceModulePresetsViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// This is the default view of _items, so any sorting or filtering applied to it is seen by
        /// every binding that uses the collection's default view.
        /// </summary>
        public ICollectionView Modules { get=> _itemsView;  }

        private Daltetia.IO.IDevice _subject;

        private readonly ObservableCollection<DriveModuleViewModel> _items = new ObservableCollection<DriveModuleViewModel>();
        /// <summary>
        /// These export contexts own the view models placed in _items, and they are disposed when
        /// Init replaces them or when Dispose runs.
        /// </summary>
        IEnumerable<ExportLifetimeContext<DriveModuleViewModel>> _moduleLtcs;
        private readonly object _itemsLock = new object();
        private readonly ICollectionView _itemsView;
        
        public DeviceModulePresetsViewModel()
        {
            _itemsView = CollectionViewSource.GetDefaultView(_items);
            // The lock registered here is the same one Init takes, which lets _items be changed
            // off the UI thread while it is bound.
            SafeGuiInvoker.TryInvoke(() => BindingOperations.EnableCollectionSynchronization(_items, _itemsLock), true);
            
        }

        /// <summary>
        /// Subject is null until Init runs, so this property and the ones below can only be read
        /// afterwards.
        /// </summary>
        public string DeviceName => Subject.Layout.DeviceName.Value;

        public string ModelName => Subject.DeviceInfo.OemModelName;

        /// <summary>
        /// Virtual devices get one icon set and physical devices get the other.
        /// </summary>
        public string DeviceKindIcon => Subject is IVirtualDevice ? "Hubot" : "Location";

        public string DeviceKindIconColor => Subject is IVirtualDevice ? "Yellow" : "LightGreen";

        public string DeviceServerIcon => Subject is IVirtualDevice ? "Box" : "Server";

        public Daltetia.IO.IDevice Subject => _subject;

        public ICommand LocateCommand
        {
            get
            {
                // A new command is built each time the property is read; its action pulses the
                // first Wink entity true then false, and it does nothing when there is no device
                // or no such entity.
                return new DelegateCommand(() =>
                {
                    if (Subject != null)
                    {
                        var wind = Subject.Layout.UncategorizedEntities.OfType<Wink>().FirstOrDefault();

                        if (wind != null)
                        {
                            wind.Value = true;
                            wind.Value = false;
                        }
                    }
                });
            }
        }

        public void Init(Daltetia.IO.IDevice device, IEnumerable<ExportLifetimeContext<DriveModuleViewModel>> moduleLtcs)
        {
            // Old contexts are disposed and the handler is unhooked from the old device before
            // _subject is overwritten, so the old device stops calling DeviceNameChanged.
            if (_moduleLtcs != null)
            {
                _moduleLtcs.DisposeOf();
            }

            if(_subject != null)
            {
                _subject.Layout.DeviceName.PropertyChanged -= DeviceNameChanged;
            }
            
            _subject = device;
            _moduleLtcs = moduleLtcs;
           
            // Clearing and refilling happen under the same lock that WPF uses, so a bound view
            // never sees a half-filled list.
            lock (_itemsLock)
            {
                _items.Clear();
                _items.AddRange(moduleLtcs.Select(i=>i.Value));
            }

            // device must be non-null, because it is dereferenced here.
            _subject.Layout.DeviceName.PropertyChanged += DeviceNameChanged;
        }

        private void DeviceNameChanged(object sender, PropertyChangedEventArgs e)
        {
            // The notification is marshalled to the UI dispatcher because the name can change on
            // another thread; when there is no Application, nothing is raised.
            Application.Current?.Dispatcher?.Invoke(() => RaisePropertyChanged(nameof(DeviceName)));
        }

        private void Dispose(bool disposing)
        {
            // _disposedValue makes a second Dispose call do nothing.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_moduleLtcs != null)
                    {
                        // ToList takes a snapshot of the contexts, and each one is then disposed.
                        _moduleLtcs.ToList().ForEach(i => i.DisposeOf());
                    }
                    
                    if(_subject != null)
                    {
                        _subject.Layout.DeviceName.PropertyChanged -= DeviceNameChanged;
                    }
                }

                _disposedValue = true;
            }
        }

        private bool _disposedValue;

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    }
