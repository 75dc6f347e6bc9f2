using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Prism.Mvvm;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// One level of the library browser: the list of all libraries, or the content of one folder.
    /// Derived classes lock _itemsSource around every change; the same lock is registered for the
    /// bindings, so the list may be changed from worker threads.
    /// </summary>
    internal abstract class LevelItemViewModelBase : BindableBase
    {
        protected readonly ObservableCollection<object> _itemsSource;
        protected readonly ICollectionView _items;
        private Folder _subject;
        private bool _isMaxDepth;

        protected LevelItemViewModelBase()
        {
            _itemsSource = new ObservableCollection<object>();
            BindingOperations.EnableCollectionSynchronization(_itemsSource, _itemsSource);
            _items = new ListCollectionView(_itemsSource);
        }

        /// <summary>
        /// The items of this level as bound by the view.
        /// </summary>
        public ICollectionView Items => _items;

        /// <summary>
        /// The folder this level shows; null for the level of all libraries.
        /// </summary>
        public Folder Subject
        {
            get => _subject;
            protected set => SetProperty(ref _subject, value);
        }

        /// <summary>
        /// Set by the repository when the level is opened, from the library's folder depth limit.
        /// </summary>
        public bool IsMaxDepth
        {
            get => _isMaxDepth;
            set => SetProperty(ref _isMaxDepth, value);
        }

        /// <summary>
        /// A copy of the items of type T, taken under the lock.
        /// </summary>
        internal List<T> ItemsOfTypeCopy<T>()
        {
            lock (_itemsSource)
            {
                return _itemsSource.OfType<T>().ToList();
            }
        }
    }
}
