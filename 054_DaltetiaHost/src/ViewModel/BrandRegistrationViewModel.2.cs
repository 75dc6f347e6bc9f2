/*
 * Keeps the list of brands this installation is authorised for as a bindable collection, mirrored
 * in a persistent register of brand ids. The constructor rebuilds the list from the register.
 * Register authenticates a code through a freshly created provider and appends the brand. The
 * remove commands take entries out of both the list and the register. The first brand added to an
 * empty list brings a seed brand in front of it at index 0, and each later entry takes the next
 * value of a running counter. After construction, every change to Items takes a lock on the
 * collection itself, the same lock WPF uses for cross-thread binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Branding;
using Daltetia.ModuleConfig;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel
{
    /// <summary>
    /// Shared export, so every importer gets the same instance and the same Items list.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BrandRegistrationViewModel : BindableBase, IDisposable
    {
        string _authenticationError;

        /// <summary>
        /// A factory rather than a single instance: Register creates a new provider export for each
        /// authentication attempt.
        /// </summary>
        [Import]
        ExportFactory<BrandAutenticationProvider> _provider;

        /// <summary>
        /// Persistent set of registered brand ids. Items is rebuilt from it at construction, and
        /// each add or remove on the list is mirrored here.
        /// </summary>
        readonly IBrandAuthorisationRegisterProvider _register;

        #region

        public ICommand SwitchCommand { get; }

        public ICommand RemoveCommand { get; }

        public ICommand AddAllBrandsCommand { get; }

        public ICommand RemoveAllCommand { get; }

        /// <summary>
        /// Inserts the seed brand with Index 0 only when Items is empty. Calling it before every
        /// add therefore puts the seed brand ahead of the first real brand, and it does nothing
        /// afterwards.
        /// </summary>
        void AddSeedBrand()
        {
            lock (Items)
            {
                if (Items.Any())
                {
                    return;
                }
                Items.Add(new SeedBrand { Name = CurrentBrandPrincipal.SeedBrand.Name, Id = CurrentBrandPrincipal.SeedBrand.Id, Index = 0 });
            }
        }

        [ImportingConstructor]
        public BrandRegistrationViewModel(IBrandAuthorisationRegisterProvider register, IOemBrandingInfoProvider brandsProvider)
        {
            Items = new ObservableCollection<SelectableBrandViewModelBase>();
            // Passes the collection itself as the lock object, so WPF's access to Items and the
            // lock (Items) blocks below use the same monitor.
            BindingOperations.EnableCollectionSynchronization(Items, Items);
            #region commands
            // AddAllBrandsCommand is only created under a debugger or in a debug session;
            // otherwise it stays null.
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                AddAllBrandsCommand = new DelegateCommand(AddAllBrands);
            }
            SwitchCommand = new DelegateCommand<SelectableBrandViewModelBase>(SwitchBrand);
            RemoveCommand = new DelegateCommand<SelectableBrandViewModelBase>(RemoveBrand);
            RemoveAllCommand = new DelegateCommand(RemoveAll);
            #endregion
            #region register
            _register = register;
            var registeredItems = _register.FetchAll();
            // A deferred query: the ordering by OemName runs again each time _allBrands is
            // enumerated, both here and in AddAllBrands.
            _allBrands = from i in brandsProvider.Fetch()
                         orderby i.OemName
                         select i;
            // Keeps only registered ids and drops the seed brand's id, because AddSeedBrand
            // supplies that entry separately.
            var sorted = _allBrands.Where(i => registeredItems.Contains(i.Id) && i.Id != CurrentBrandPrincipal.SeedBrand.Id).ToList();
            // Index 0 belongs to the seed brand, so real brands start at 1. For example,
            // registered brands named Beta and Alpha give Seed 0, Alpha 1, Beta 2.
            _currentIndex = 1;
            if (sorted.Any())
            {
                AddSeedBrand();
                foreach (var rb in sorted)
                {
                    // Default and Internal become EvtalinBrand and External becomes OemBrand; any
                    // other OemType adds nothing and uses no index.
                    switch (rb.OemType)
                    {
                        case OemType.Default:
                        case OemType.Internal:
                            Items.Add((new EvtalinBrand { Name = rb.OemName, Id = rb.Id, Index = _currentIndex++ }));
                            break;
                        case OemType.External:
                            Items.Add((new OemBrand { Name = rb.OemName, Id = rb.Id, Index = _currentIndex++ }));
                            break;
                    }
                }
            }
            #endregion
            // Set on the field rather than the property, so no change notification fires during
            // construction; the handler subscribed next keeps it current from then on.
            _isSwitchable = Items.Any();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Empties the list and the register and resets the current brand principal; it does
        /// nothing when the list is already empty.
        /// </summary>
        void RemoveAll()
        {
            lock (Items)
            {
                if (Items.Any())
                {
                    Items.Clear();
                    _register.Clear();
                    CurrentBrandPrincipal.Reset();
                }
            }
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (Items)
            {
                IsSwitchable = Items.Any();
            }
        }

        /// <summary>
        /// Switches the current brand principal to the chosen item's Id without touching the list
        /// or the register.
        /// </summary>
        void SwitchBrand(SelectableBrandViewModelBase obj)
        {
            CurrentBrandPrincipal.ChangeTo(obj.Id);
        }

        void RemoveBrand(SelectableBrandViewModelBase selectedBrand)
        {
            lock (Items)
            {
                Items.Remove(selectedBrand);
                _register.Remove(selectedBrand.Id);
                // When one item is left, the list and register are both cleared and the principal
                // reset, as in RemoveAll. For example, with Seed and Alpha listed, removing Alpha
                // leaves one item, so the seed entry goes too and the list ends empty.
                if (Items.Count == 1)
                {
                    Items.Clear();
                    _register.Clear();
                    CurrentBrandPrincipal.Reset();
                }
            }
        }

        public ObservableCollection<SelectableBrandViewModelBase> Items { get; }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }
        bool _isBusy;

        public bool IsSwitchable
        {
            get => _isSwitchable;
            private set => SetProperty(ref _isSwitchable, value);
        }
        bool _isSwitchable;

        public string AuthenticationError
        {
            get => _authenticationError;
            private set => SetProperty(ref _authenticationError, value);
        }

        /// <summary>
        /// Adds every known brand whose id is missing from the register snapshot taken at the
        /// start; brands already registered are left alone. IsBusy is raised and lowered around
        /// each brand in turn.
        /// </summary>
        void AddAllBrands()
        {
            var registersBrands = _register.FetchAll();
            _allBrands.ToList().ForEach(b =>
            {
                IsBusy = true;
                if (!registersBrands.Contains(b.Id))
                {
                    switch (b.OemType)
                    {
                        case OemType.Default:
                        case OemType.Internal:
                            AddSeedBrand();
                            lock (Items)
                            {
                                Items.Add(new EvtalinBrand { Name = b.OemName, Id = b.Id, Index = _currentIndex++ });
                            }
                            _register.Add(b.Id);
                            break;
                        case OemType.External:
                            AddSeedBrand();
                            lock (Items)
                            {
                                Items.Add(new OemBrand { Name = b.OemName, Id = b.Id, Index = _currentIndex++ });
                            }
                            _register.Add(b.Id);
                            break;
                    }
                }
                IsBusy = false;
            });
        }

        private IEnumerable<IOemInfo> _allBrands;

        int _currentIndex;

        /// <summary>
        /// Returns true only when the code authenticates and names a brand not yet listed;
        /// otherwise it returns false, sets AuthenticationError to say why, and adds nothing.
        /// </summary>
        public bool Register(SecureString authorisationCode)
        {
            // An empty code is refused before any provider is created.
            if (authorisationCode.Length == 0)
            {
                AuthenticationError = "Authorization code expected.";
                return false;
            }

            IsBusy = true;
            // A new provider export is created for each attempt; info is used only when
            // Authenticate returns true.
            if (_provider.CreateExport().Value.Authenticate(authorisationCode, out var info))
            {
                AuthenticationError = "";
                // The seed brand is always present and a listed brand is already there, so
                // registering either is refused with an error.
                if (CurrentBrandPrincipal.SeedBrand.Id == info.Id || Items.Any(i => i.Id == info.Id))
                {
                    IsBusy = false;
                    AuthenticationError = info.Name + " brand already configured";
                    return false;
                }
                // In both cases the id goes into the register before the item is added, and the
                // seed brand is put in first if the list was empty.
                switch (info)
                {
                    case OemAuthorisedBrandInfo oem:
                        _register.Add(oem.Id);
                        AddSeedBrand();
                        lock (Items)
                        {
                            Items.Add(new OemBrand { Name = oem.Name, Id = oem.Id, Index = _currentIndex++ });
                        }
                        break;
                    case EvtalinAuthorisedBrandInfo evtalin:
                        _register.Add(evtalin.Id);
                        AddSeedBrand();
                        lock (Items)
                        {
                            Items.Add(new EvtalinBrand { Name = evtalin.Name, Id = evtalin.Id, Index = _currentIndex++ });
                        }
                        break;
                    default:
                        throw new System.NotImplementedException();
                }
                IsBusy = false;
                return true;
            }

            IsBusy = false;
            AuthenticationError = "Authorization code not recognised - try again";
            return false;
        }

        /// <summary>
        /// Clears any error message left by an earlier Register call.
        /// </summary>
        internal void PasswordCleared()
        {
            AuthenticationError = string.Empty;
        }

        private bool disposedValue;

        /// <summary>
        /// Detaches the collection handler only once; later calls see disposedValue and do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Items.CollectionChanged -= Items_CollectionChanged;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Base of every list entry: Name and Id come from the brand data, and Index is the counter
    /// value it was given, with 0 for the seed brand.
    /// </summary>
    public abstract class SelectableBrandViewModelBase
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public int Index { get; set; }
    }

    /// <summary>
    /// The subclasses add no members; an item's type alone records which kind of brand it is.
    /// </summary>
    public sealed class OemBrand : SelectableBrandViewModelBase
    {

    }

    public sealed class SeedBrand : SelectableBrandViewModelBase
    {

    }

    public sealed class EvtalinBrand : SelectableBrandViewModelBase
    {

    }
}
