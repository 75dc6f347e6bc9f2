/*
 * Keeps a list of items that can be changed from any thread and shows it to WPF as a sorted
 * collection view. Add and Remove lock the list itself. That list is also the object registered as
 * its synchronization lock, so WPF reads of the view wait on the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    class GroupSummary<T> : BindableBase
    {
        ObservableCollection<T> _items;
        private readonly Func<T, T, bool> removeComparer;

        public GroupSummary(Func<T, T, bool> removeComparer, IEnumerable<SortDescription> sortDescriptions)
        {
            _items = new ObservableCollection<T>();

            SafeGuiInvoker.TryInvoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(_items, _items);
                Items = CollectionViewSource.GetDefaultView(_items);
                Items.SortDescriptions.AddRange(sortDescriptions);
            },true);
            
            this.removeComparer = removeComparer;
        }

        public void Add(T t)
        {
            lock (_items)
            {
                _items.Add(t);
            }
        }

        public void Remove(T t)
        {
            lock (_items)
            {
                // ToList takes a snapshot first, because removing from the collection while the
                // Where query enumerates it would throw. Every item that the comparer matches is
                // removed, and nothing is removed if none match.
                _items.Where(a=> removeComparer.Invoke(a, t)).ToList().ForEach(item => _items.Remove(item));
            }
        }

        public ICollectionView Items { get; set; }
    }
}
