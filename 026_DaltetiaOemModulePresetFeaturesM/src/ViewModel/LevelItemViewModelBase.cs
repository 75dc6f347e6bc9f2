using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Prism.Mvvm;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// One column of the repository browser: the items of a level and the view over them. Every
    /// access to the item list takes a lock on the list itself, the same object that is handed to
    /// the binding engine for cross-thread access.
    /// </summary>
    internal abstract class LevelItemViewModelBase : BindableBase
    {
        protected readonly ObservableCollection<object> _itemsSource = new ObservableCollection<object>();
        protected readonly ICollectionView _items;
        private bool _isEnabled = true;

        protected LevelItemViewModelBase()
        {
            BindingOperations.EnableCollectionSynchronization(_itemsSource, _itemsSource);
            _items = CollectionViewSource.GetDefaultView(_itemsSource);
        }

        public ICollectionView Items => _items;

        /// <summary>
        /// The folder this level shows; null for the all-libraries level.
        /// </summary>
        public Folder Subject { get; protected set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// A snapshot of the items of type T, taken under the list lock.
        /// </summary>
        public List<T> ItemsOfTypeCopy<T>()
        {
            lock (_itemsSource)
            {
                return _itemsSource.OfType<T>().ToList();
            }
        }
    }
}
