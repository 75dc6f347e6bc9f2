/*
 * Builds a per-device summary of the selected input channels for binding. Update groups the
 * selection by device, creates one title observer per channel from the imported factory, and wraps
 * each channel in a SelectedInputChannelViewModel. Each group becomes a virtual or a physical
 * device model, depending on the device's type. The new list replaces the old items under a lock
 * on the collection itself. That object is also the lock registered for WPF collection
 * synchronization, so the bound view and updates from other threads do not collide. Clear disposes
 * and empties the items the same way.
 */
using Prism.Mvvm;

using Daltetia.Host.Infrastructure;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class InputChannelsSelectionSummaryViewModel
        : BindableBase
    {
        #region Import
        [Import("input.channel.button.title.observer.1")]
        private ExportFactory<IInputChannelTitleObserver> _titleObserverFactory;
        #endregion

        private ObservableCollection<DeviceSelectedInputChannelsModelbase> _items;

        public InputChannelsSelectionSummaryViewModel()
        {
            _items = new ObservableCollection<DeviceSelectedInputChannelsModelbase>();
            // The collection is its own lock object, so WPF takes the same lock that Update and
            // Clear hold; without this registration, changing the collection off the dispatcher
            // thread is rejected by WPF.
            BindingOperations.EnableCollectionSynchronization(_items, _items);

            Items = CollectionViewSource.GetDefaultView(_items);
        }

        #region Binding Props

        public ICollectionView Items { get; }

        #endregion

        public void Update(IEnumerable<Tuple<Data.IInputChannel, IRelativeDeadbandObserver<RelativeGainDeadband>>> selection)
        {
            // GroupBy keeps devices and channels in first-seen order; an empty selection yields an
            // empty list, so Update then only disposes and clears the old items.
            var grouped = selection.GroupBy(
                i => i.Item1.Device
            );
            var list = new List<DeviceSelectedInputChannelsModelbase>();
            foreach(var i in grouped)
            {
                var channelVms = new List<SelectedInputChannelViewModel>();
                foreach(var ii in i)
                {
                    var titleObserverExport = _titleObserverFactory.CreateExport(); // disposed in model
                    // Precondition: every selected channel must also implement IInputDspModel, or
                    // this cast throws.
                    titleObserverExport.Value.Observe((Data.IInputDspModel)ii.Item1);
                    channelVms.Add(new SelectedInputChannelViewModel(titleObserverExport));
                }
                if(i.Key is IO.IVirtualDevice)
                {
                    list.Add(new VirtualDeviceSelectedInputChannelsModel(i.Key, channelVms));
                }
                else
                {
                    list.Add(new PhysicalDeviceSelectedInputChannelsModel(i.Key, channelVms));
                }
            }
            lock (_items)
            {
                // ToList takes a snapshot, so each old entry gets DisposeOf before the collection
                // is cleared.
                _items.ToList().ForEach(i => i.DisposeOf());
                _items.Clear();
                _items.AddRange(list);
            }
        }

        internal void Clear()
        {
            lock (_items)
            {
                _items.ToList().ForEach(i => i.DisposeOf());
                _items.Clear();
            }
        }
    }
}
