/*
 * Creates a new master preset library with a name no existing library uses. It then tells the rest
 * of the module whether this was the user's first library. ExecuteAsync raises Started, asks a
 * fresh naming provider for a name that avoids every library name in AllLibrariesViewModel, and
 * creates the library through a fresh creator export. It raises Completed and then publishes
 * InitialLibraryCreatedEvent or MasterLibraryCreatedEvent depending on how many master libraries
 * the current account owns. Known failures raise Aborted and show a dialog. IsBusy is set for the
 * whole run, which disables the command and is reset in finally.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.Security;
using Resources = Daltetia.OemModulePreset.Features.Module.Properties.Resources;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(CreateLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CreateLibraryCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<ICreateMasterDriveModulePresetLibraryProvider> _createLibFac;
        /// <summary>
        /// Lazy defers resolving the libraries view model until the first execution reads Value.
        /// </summary>
        private readonly Lazy<AllLibrariesViewModel> _allLibrariesVm;
        private readonly IDiscoveredPresetLibraries _presetLibraries;
        /// <summary>
        /// Each execution creates and disposes its own naming provider export instead of keeping
        /// one across runs.
        /// </summary>
        private readonly ExportFactory<ObjectNamingStrategyProvider> _namingProviderExporter;
        private bool _isBusy;

        [ImportingConstructor]
        public CreateLibraryCommand(DialogProvider dialogProvider, IEventAggregator eventAggregator, IDiscoveredPresetLibraries presetLibraries, Lazy<AllLibrariesViewModel> allLibrariesVm, ExportFactory<ICreateMasterDriveModulePresetLibraryProvider> createLibFac, ExportFactory<ObjectNamingStrategyProvider> namingProviderExporter)
        {
            _isBusy = false;
            _dialogProvider = dialogProvider;
            _eventAggregator = eventAggregator;
            _presetLibraries = presetLibraries;
            _createLibFac = createLibFac;
            _allLibrariesVm = allLibrariesVm;
            _namingProviderExporter = namingProviderExporter;
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                // This goes through SafeGuiInvoker because ExecuteAsync resumes after awaits and
                // may change IsBusy at that point.
                SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this));
            }
        }

        public event EventHandler CanExecuteChanged;
        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler Aborted;


        /// <inheritdoc />
        public bool CanExecute(object parameter) => !_isBusy;

        /// <inheritdoc />
        public async void Execute(object parameter)
        {
            // The command parameter is dropped, and ExecuteAsync ignores the one it receives.
            await ExecuteAsync(null);
        }

        public async Task ExecuteAsync(object parameter)
        {
            IsBusy = true;
            // Started is raised before the try, so every Started is followed by Completed or
            // Aborted unless an unhandled exception type occurs.
            MulticastEventer.CallAllAndCatch(Started, this);
            try
            {
                // Create library with new unique name:
                using (var creatorExport = _createLibFac.CreateExport())
                using (var namingProviderExport = _namingProviderExporter.CreateExport())
                {

                    // These are the names of every library currently shown in the libraries view
                    // model, and the new name must avoid them.
                    var prohibitedNames =
                        _allLibrariesVm.Value.ItemsOfTypeCopy<LibraryViewModel>().Select(i => i.Name);

                    // Resources.NewPresetDefaultName is the base name the naming provider works
                    // from when picking an unused one.
                    var newName = namingProviderExport.Value.NextName(prohibitedNames,Resources.NewPresetDefaultName);

                    var masterLibProvider = creatorExport.Value;

                    var library = masterLibProvider.Create(newName);
                    
                    // Completed fires as soon as creation returns, before the creation events are
                    // published.
                    MulticastEventer.CallAllAndCatch(Completed, this);
                    
                    // Counts only master libraries whose OemId equals the signed-in account id.
                    var libCount = _presetLibraries.MasterLibraries.Count(i =>
                        i.OemId == CurrentUserSecuityPrincipal.AccountId);

                    // A count of exactly one is treated as this being the user's first library.
                    // Example: the count goes from 0 to 1, so InitialLibraryCreatedEvent is
                    // published; from 2 to 3, MasterLibraryCreatedEvent is published.
                    if (libCount == 1)
                    {
                        _eventAggregator.GetEvent<InitialLibraryCreatedEvent>().Publish(library);
                    }
                    else
                    {
                        
                        _eventAggregator.GetEvent<MasterLibraryCreatedEvent>().Publish(library);
                    }
                }
            }
            catch (Daltetia.ModuleConfig.UnauthorizedAccessException ex)
            {
                MulticastEventer.CallAllAndCatch(Aborted, this);
                await _dialogProvider.ShowMessageAsync(ex.Message);
            }
            catch (InvalidOperationException)
            {
                MulticastEventer.CallAllAndCatch(Aborted, this);
                await _dialogProvider.ShowMessageAsync(Resources.UnableToCreateLib,
                    Resources.TryAgainSoon);
            }
            finally
            {
                // This resets the busy flag on success, on both handled failures and on any
                // exception that escapes.
                IsBusy = false;
            }
        }
    }
}
