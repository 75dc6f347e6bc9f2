/*
 * Keeps the list of brands the user has registered, mirrored into an
 * IBrandAuthorisationRegisterProvider, and lets the user add one by authorisation code, switch to
 * one, or remove one or all. The constructor rebuilds Items from the register's stored ids matched
 * against the provider's brand list, and each later add or remove updates Items and the register
 * together. Every add goes through AddSeedBrand first, so a SeedBrand entry for
 * CurrentBrandPrincipal.SeedBrand sits at Index 0 before the first real brand; removing the last
 * real brand clears everything and resets CurrentBrandPrincipal. IsSwitchable tracks whether Items
 * has entries through a CollectionChanged handler that Dispose detaches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Windows.Input;

using Prism.Commands;
using Prism.Mvvm;

using Daltetia.Branding;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Host.ViewModel {

    /// <summary>
    /// One shared instance per container, so the view and any other importer work on the same Items
    /// and register.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BrandRegistrationViewModel : BindableBase, IDisposable {

        /// <summary>
        /// Brand list from the provider, sorted by name; the LINQ ordering is deferred, so each
        /// enumeration sorts the Fetch result again.
        /// </summary>
        private IEnumerable<IOemInfo> _allBrands;
        private string _authenticationError;


        /// <summary>
        /// A factory rather than a single import, so Register creates a fresh authentication
        /// provider on each attempt.
        /// </summary>
        [Import]
        private ExportFactory<BrandAutenticationProvider> _provider;

        public ICommand SwitchCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand AddAllBrandsCommand { get; }
        public ICommand RemoveAllCommand { get; }

        /// <summary>
        /// Adds the seed entry only when Items is empty, so calling it before every add places it
        /// once, at Index 0, ahead of the real brands.
        /// </summary>
        private void AddSeedBrand() {
            if(Items.Any()) return;

            Items.Add(new SeedBrand() {
                Name = CurrentBrandPrincipal.SeedBrand.Name,
                Id = CurrentBrandPrincipal.SeedBrand.Id,
                Index = 0
            });
        }

        [ImportingConstructor]
        public BrandRegistrationViewModel(
            IBrandAuthorisationRegisterProvider register,
            IOemBrandingInfoProvider brandsProvider) {

            Items = new ObservableCollection<SelectableBrandViewModelBase>();

            // The add-all command is created only if a debugger was attached at construction;
            // otherwise AddAllBrandsCommand stays null.
            if (Debugger.IsAttached) {
                AddAllBrandsCommand = new DelegateCommand(AddAllBrands);
            }

            SwitchCommand = new DelegateCommand<SelectableBrandViewModelBase>(SwitchBrand);
            RemoveCommand = new DelegateCommand<SelectableBrandViewModelBase>(RemoveBrand);

            RemoveAllCommand = new DelegateCommand(RemoveAll);

             _register = register;

            // Ids held by the register; only brands found both here and in the provider list
            // become entries.
            var  registeredItems = _register.FetchAll();

            _allBrands = brandsProvider.Fetch().OrderBy(i => i.OemName);

            // The seed id is excluded because the SeedBrand entry stands for it. Example: register
            // holds {seed, A}, provider lists A and B, so only A becomes a real entry.
            var knownBrands = _allBrands.Where(i => registeredItems.Contains(i.Id) && i.Id != CurrentBrandPrincipal.SeedBrand.Id).ToList();

            // Index 0 belongs to the seed, so real brands number from 1; the counter only grows,
            // so removed indexes are not reused. Example: seed 0, A 1, B 2; remove A, then
            // register C, and C gets 3.
            _currentIndex = 1;
            // With no known brand the list stays empty, with no seed entry either.
            if (knownBrands.Any()) {
                AddSeedBrand();
                foreach (var b in knownBrands) {
                    switch (b.OemType) {
                            case OemType.Evtalin:
                            case OemType.EvtalinInternal:
                                Items.Add(new EvtalinBrand() { Name = b.OemName, Id = b.Id, Index = _currentIndex++ });
                                break;
                            case OemType.Oem:
                                Items.Add(new OemBrand() { Name = b.OemName, Id = b.Id, Index = _currentIndex++ });
                                break;
                            // Types other than Oem and the two Evtalin kinds get no entry,
                            // although their ids stay in the register.
                            default:
                                break;
                    }
                }
            }

            // Set on the field directly because nothing is bound yet; the handler subscribed next
            // keeps it current from here on.
            _isSwitchable = Items.Any();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Does nothing on an empty list, so the register and principal are left untouched in that
        /// case.
        /// </summary>
        private void RemoveAll() {
            if (!Items.Any()) return;
            Items.Clear();
            _register.Clear();
            CurrentBrandPrincipal.Reset();
        }

        private void Items_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            IsSwitchable = Items.Any();
        }

        private void SwitchBrand(SelectableBrandViewModelBase obj) {
            CurrentBrandPrincipal.ChangeTo(obj.Id);
        }

        private void RemoveBrand(SelectableBrandViewModelBase selectedBrand) {
            Items.Remove(selectedBrand);
            _register.Remove(selectedBrand.Id);
            // Example: seed, A, B; removing B leaves 2 entries, removing A then leaves only the
            // seed, so Items and the register are cleared and the principal reset.
            if (Items.Count == 1) {
                Items.Clear();
                _register.Clear();
                CurrentBrandPrincipal.Reset();
            }
        }

        public ObservableCollection<SelectableBrandViewModelBase> Items { get; }
        private readonly IBrandAuthorisationRegisterProvider _register;

        private bool _isBusy;

        private int _currentIndex;
        private bool _isSwitchable;

        public bool IsBusy {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        public bool IsSwitchable {
            get => _isSwitchable;
            private set => SetProperty(ref _isSwitchable, value);
        }


        public string AuthenticationError {
            get => _authenticationError;
            private set => SetProperty(ref _authenticationError , value);
        }

        private void AddAllBrands() {
            // Snapshot taken once before the loop; brands added inside the loop are not re-checked
            // against it.
            var registersBrands = _register.FetchAll();
            _allBrands.ToList().ForEach(b => {
                    IsBusy = true;
                    //add brand if not registered
                    if (!registersBrands.Contains(b.Id)) {
                        switch (b.OemType) {
                            case OemType.Evtalin:
                            case OemType.EvtalinInternal:
                                // The seed entry goes in before the first added brand when the
                                // list was empty.
                                AddSeedBrand();
                                Items.Add(new EvtalinBrand() {Name = b.OemName, Id = b.Id, Index = _currentIndex++});
                                _register.Add(b.Id);
                                break;
                            case OemType.Oem:
                                AddSeedBrand();
                                Items.Add(new OemBrand() {Name = b.OemName, Id = b.Id, Index = _currentIndex++});
                                _register.Add(b.Id);
                                break;
                        }
                    }

                    IsBusy = false;
                });
        }

        // ReSharper disable once RedundantNameQualifier
        public bool Register(System.Security.SecureString authorisationCode) {
            // An empty code is rejected before IsBusy is set or a provider is created.
            if (authorisationCode.Length == 0) {
                AuthenticationError = "Authorization code expected.";
                return false;
            }
            IsBusy = true;
            // Authenticate returns the brand info through the out parameter; only a true result
            // takes this branch.
            if (_provider.CreateExport().Value.Authenticate(authorisationCode, out AuthorisedBrandInfoBase authorisedBrandInfo)) {
                AuthenticationError = "";
                IsBusy = false;
                // A valid code for a brand already present, the seed included, sets an error and
                // changes nothing.
                if (CurrentBrandPrincipal.SeedBrand.Id == authorisedBrandInfo.Id) {
                    AuthenticationError = $"{authorisedBrandInfo.Name} brand already configured";
                    return false;
                }
                if (Items.Any(i => i.Id == authorisedBrandInfo.Id)) {
                    AuthenticationError = $"{authorisedBrandInfo.Name} brand already configured";
                    return false;
                }
                switch (authorisedBrandInfo) {
                    case OemAuthorisedBrandInfo _:
                        // The id is registered before the seed entry and the brand entry are added
                        // to Items.
                        _register.Add(authorisedBrandInfo.Id);
                        AddSeedBrand();
                        Items.Add(new OemBrand() {
                            Name = authorisedBrandInfo.Name,
                            Id = authorisedBrandInfo.Id,
                            Index = _currentIndex++
                        });
                        break;
                    case EvtalinAuthorisedBrandInfo _:
                        _register.Add(authorisedBrandInfo.Id);
                        AddSeedBrand();
                        Items.Add(new EvtalinBrand() {
                            Name = authorisedBrandInfo.Name,
                            Id = authorisedBrandInfo.Id,
                            Index = _currentIndex++
                        });
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // True comes back only when a new brand entry was added.
                return true;
            }
            IsBusy = false;
            AuthenticationError = "Authorization code not recognised - try again";
            return false;
        }

        /// <summary>
        /// Resets the error text to empty without touching Items or the register.
        /// </summary>
        internal void PasswordCleared() => AuthenticationError = string.Empty;

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeat calls do nothing; the handler is detached only when disposing
        /// is true.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    Items.CollectionChanged -= Items_CollectionChanged;
                }
                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// The three sealed subclasses add nothing, so the concrete type alone tells seed, OEM and
    /// Evtalin entries apart.
    /// </summary>
    public abstract class SelectableBrandViewModelBase {

        public string Name { get; set; }

        public string Id { get; set; }

        public int Index { get; set; }
    }

    public sealed class OemBrand : SelectableBrandViewModelBase { }

    public sealed class SeedBrand : SelectableBrandViewModelBase { }

    public sealed class EvtalinBrand : SelectableBrandViewModelBase { }
}
