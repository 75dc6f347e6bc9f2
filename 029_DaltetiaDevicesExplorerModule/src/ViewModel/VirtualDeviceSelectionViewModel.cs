/*
 * Backs the flyout that lists the current brand's virtual devices for adding. The first open
 * starts a one-shot background initialization. It shows a busy state, loads the brand's devices
 * from the factory in sorted order and then switches the view to its item list. A brand change
 * reloads the list. Items is the collection's default view, and its filter is swapped between a
 * default predicate and a search predicate built from SearchText. Under a debugger or in debug
 * mode, extra commands act on the DebugVirtualDeviceInfo items currently visible in that view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Devices.Explorer.Module.Providers;
using Daltetia.Devices.Explorer.Module.Properties;
using Daltetia.Session;
using Daltetia.Devices.Explorer.Module.Commands;
using Daltetia.Security;


namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    /// <summary>
    /// Shared, so importers in one container see the same list, open state and one-time bootstrap.
    /// </summary>
    [Export(typeof(VirtualDeviceSelectionViewModel)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VirtualDeviceSelectionViewModel : BindableBase, IDisposable
    {
        private bool _isDisposed;
        private readonly ObservableCollection<VirtualDeviceInfoBase> _currentBrandVirtuals;
        /// <summary>
        /// Replaced by an empty action on its first call, so initialization runs only once.
        /// </summary>
        private Action _bootstrap;
        /// <summary>
        /// Hides entries whose ModelName is the empty string.
        /// </summary>
        private readonly Predicate<object> _defaultSearch;
        private bool _isOpen;
        /// <summary>
        /// Null outside debug mode. In debug mode it holds the DebugVirtualDeviceInfo items that
        /// pass the view's filter, and it is rebuilt on every collection change.
        /// </summary>
        private System.Collections.Generic.List<DebugVirtualDeviceInfo> _selectedDebugItems;
        private readonly Lazy<VirtualDevicesFactory> _factory;

        public AddOneVirtualDeviceAndCloseFlyoutCommand AddOneDeviceAndCloseCommand { get; }

        public InsertVirtualDeviceCommand AddOneDeviceCommand { get; }

        public ICommand InitializeViewCommand { get; private set; }

        public ICommand TextBoxButtonCmd { get; }

        public ICollectionView Items { get; }

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                // Only a real change calls _bootstrap. Opening and closing both call it, but only
                // the first call does any work.
                if (SetProperty(ref _isOpen, value))
                {
                    _bootstrap();
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread, so view-bound properties are set through the GUI invoker. Loading
        /// starts 300 ms after the busy state is shown.
        /// </summary>
        private async Task Initialize()
        {
            await Host.Infrastructure.SafeGuiInvoker.InvokeAsync(() =>
            {
                BusyMessage = UxResource.PleaseWaitStartingService;
                View = VirtualDevicesSelectionViewState.Busy;
            });
            await Task.Delay(300);
            PrepareForCurrentBrand();
            // Debug commands exist only under this same condition, so raising their
            // CanExecuteChanged outside it would hit null properties.
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                await Host.Infrastructure.SafeGuiInvoker.InvokeAsync(() =>
                {
                    DebugResetAllCountsCommand.RaiseCanExecuteChanged();
                    DebugIncDeviceCountCommand.RaiseCanExecuteChanged();
                    DebugDecDeviceCountCommand.RaiseCanExecuteChanged();
                    DebugDevDeviceToggleDanteCommand.RaiseCanExecuteChanged();
                });
            }

            await Host.Infrastructure.SafeGuiInvoker.InvokeAsync(() =>
            {
                View = VirtualDevicesSelectionViewState.ItemsFound;
            });
        }

        private void PrepareForCurrentBrand()
        {
            // Sorted by architecture, then model name, then interface number. The ordered query is
            // enumerated by AddRange inside the GUI callback.
            var items = _factory.Value.FetchAll(CurrentBrandPrincipal.CurrentBrand.Id)
            .OrderBy(i => i.Architecture)
            .ThenBy(i => i.ModelName)
            .ThenBy(i => i.InterfaceNo);

            Host.Infrastructure.SafeGuiInvoker.InvokeAsync(() =>
            {
                _currentBrandVirtuals.Clear();
                // The filter rejects everything while the list is refilled and is then reset to
                // the default predicate. A reload therefore shows the default-filtered list
                // whatever SearchText holds.
                Items.Filter = p => false;
                _currentBrandVirtuals.AddRange(items);
                Items.Filter = _defaultSearch;
            });
        }

        /// <summary>
        /// Initializes a new instance of the view model.
        /// </summary>
        [ImportingConstructor]
        public VirtualDeviceSelectionViewModel(Lazy<VirtualDevicesFactory> factory, AddOneVirtualDeviceAndCloseFlyoutCommand addOneDeviceAndCloseCommand, InsertVirtualDeviceCommand addOneDeviceCommand, VirtualDeviceBindingConfigurationViewModel VirtualDeviceBindingConfig)
        {
            _factory = factory;
            AddOneDeviceAndCloseCommand = addOneDeviceAndCloseCommand;
            // Closing through this command sets IsOpen to false, which calls _bootstrap like any
            // other change.
            AddOneDeviceAndCloseCommand.CloseFlyout = () => IsOpen = false;
            AddOneDeviceCommand = addOneDeviceCommand;
            _currentBrandVirtuals = new ObservableCollection<VirtualDeviceInfoBase>();
            // Filters set on this default view do not alter _currentBrandVirtuals itself.
            Items = CollectionViewSource.GetDefaultView(_currentBrandVirtuals);
            
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                _selectedDebugItems = new System.Collections.Generic.List<DebugVirtualDeviceInfo>();
                // Each debug command is enabled only while at least one debug item is visible.
                DebugResetAllCountsCommand = new DelegateCommand(ResetDeviceCounts, () => _selectedDebugItems.Any());
                DebugIncDeviceCountCommand = new DelegateCommand(IncDeviceCounts, () => _selectedDebugItems.Any());
                DebugDecDeviceCountCommand = new DelegateCommand(DecDevicesCounts, () => _selectedDebugItems.Any());
                DebugDevDeviceToggleDanteCommand = new DelegateCommand(DevDevicesToggleDante, () => _selectedDebugItems.Any());
                DebugAddOneOfEachListedDevicesCommand = new DelegateCommand(DebugAddOneOfEachListedDevices, () => _selectedDebugItems.Any());
                // Keeps _selectedDebugItems in step with what the filtered view shows.
                Items.CollectionChanged += Debug_SearchResults_CollectionChanged;
                VirtualDeviceBindingConfigurator = VirtualDeviceBindingConfig;
            }

            // This will initialize the first time the flyout is opened and then never again.
            _bootstrap = () =>
            {
                // The swap happens first, so later IsOpen changes do nothing. Initialize runs on
                // the thread pool and its task is not awaited.
                _bootstrap = () => { };
                Task.Run(() => Initialize());
            };

            _defaultSearch = p =>
            {
                VirtualDeviceInfoBase info = (VirtualDeviceInfoBase)p;
                return info.ModelName != string.Empty;
            };

            // Detached again in Dispose.
            CurrentBrandPrincipal.CurrentBrandChanged += BrandChanged;

        }

        


        #region dEBUG

        private void Debug_SearchResults_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Rebuilt from the view, so filtered-out debug items are never affected by the debug
            // commands.
            _selectedDebugItems = Items.OfType<DebugVirtualDeviceInfo>().ToList();

            DebugResetAllCountsCommand.RaiseCanExecuteChanged();
            DebugIncDeviceCountCommand.RaiseCanExecuteChanged();
            DebugDecDeviceCountCommand.RaiseCanExecuteChanged();
            DebugDevDeviceToggleDanteCommand.RaiseCanExecuteChanged();
            DebugAddOneOfEachListedDevicesCommand.RaiseCanExecuteChanged();
        }


        private void DecDevicesCounts()
        {
            // Counts are decremented only when positive, so they never drop below zero.
            _selectedDebugItems.ForEach((DebugVirtualDeviceInfo i) =>
            {
                if (i.AddOnDbugStartup > 0)
                {
                    i.AddOnDbugStartup -= 1;
                }
            });
        }
        private void DevDevicesToggleDante()
        {
            // Flips IsDanteInstalled on each visible debug item.
            _selectedDebugItems.ToList().ForEach((DebugVirtualDeviceInfo i) => { i.IsDanteInstalled = !i.IsDanteInstalled; });
        }

        private void IncDeviceCounts()
        {
            // Raises each visible debug item's startup count by one.
            _selectedDebugItems.ForEach((DebugVirtualDeviceInfo i) =>
            {
                i.AddOnDbugStartup += 1;
            });
        }
        
        private void ResetDeviceCounts()
        {
            // Sets the startup count of every visible debug item back to zero.
            _selectedDebugItems.ForEach((DebugVirtualDeviceInfo i) => i.AddOnDbugStartup = 0);
        }

        #endregion
        #region Properties
        private string _busyMessage;

        public string BusyMessage
        {
            get
            {
                return _busyMessage;
            }
            private set
            {
                SetProperty(ref _busyMessage, value);
            }
        }

        private string _searchText;

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    
                    // A blank or whitespace search restores the default predicate instead of
                    // running the searcher.
                    if (string.IsNullOrWhiteSpace(_searchText))
                    {
                        Items.Filter = _defaultSearch;
                    }
                    else
                    {
                        // A new searcher is built for each changed search text and captured by the
                        // filter.
                        SearchVirtualDeviceInfoProvider searher = new SearchVirtualDeviceInfoProvider(_searchText);
                        Items.Filter = p =>
                        {
                            VirtualDeviceInfoBase info = (VirtualDeviceInfoBase)p;
                            return searher.Parse(info);
                        };
                    }

                    // Reflects the filtered result; a search that matches nothing shows
                    // NoItemsFound.
                    View = (Items.IsEmpty) ? VirtualDevicesSelectionViewState.NoItemsFound : VirtualDevicesSelectionViewState.ItemsFound;
                }
            }
        }

        private VirtualDevicesSelectionViewState _view;

        public VirtualDevicesSelectionViewState View
        {
            get
            {
                return _view;
            }
            private set
            {
                SetProperty(ref _view, value);
            }
        }
        #endregion

        #region D-Backs
        public DelegateCommand DebugResetAllCountsCommand { get; }

        public DelegateCommand DebugIncDeviceCountCommand { get; }

        public DelegateCommand DebugDecDeviceCountCommand { get; }

        public DelegateCommand DebugDevDeviceToggleDanteCommand { get; }

        public DelegateCommand DebugAddOneOfEachListedDevicesCommand { get; }

        public VirtualDeviceBindingConfigurationViewModel VirtualDeviceBindingConfigurator { get; }
        #endregion

        /// <summary>
        /// Reloads the list for the new brand. Collection changes are marshalled to the GUI by
        /// PrepareForCurrentBrand.
        /// </summary>
        private void BrandChanged(object sender, BrandPrincipalChangeEventArgs e)
        {
            PrepareForCurrentBrand();
        }

        public void Dispose(Boolean disposing)
        {
            // Repeated calls return at once.
            if (_isDisposed) { return; }

            if (disposing)
            {
                CurrentBrandPrincipal.CurrentBrandChanged -= BrandChanged;
                // Null-conditional because the debug list exists only in debug mode.
                _selectedDebugItems?.Clear();
                _currentBrandVirtuals.Clear();
            }
            _isDisposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            // Tell the garbage munchers to skip dealing with this instance.
            GC.SuppressFinalize(this);
        }

        private void DebugAddOneOfEachListedDevices()
        {
            // The first visible debug item is added, then each remaining one in view order. The
            // flyout then closes. CanExecute keeps First from running on an empty list.
            AddOneDeviceCommand.Execute(_selectedDebugItems.First());
            _selectedDebugItems.Skip(1).ToList().ForEach((DebugVirtualDeviceInfo i) => { AddOneDeviceCommand.Execute(i); });
            IsOpen = false;
        }
    }
}
