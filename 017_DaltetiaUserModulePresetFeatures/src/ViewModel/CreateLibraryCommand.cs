/*
 * Creates a new user preset library under a name that no existing library uses. ExecuteAsync marks
 * the command busy and raises Started. It then picks a free name from the libraries shown in
 * AllLibrariesViewModel and creates the library on a worker thread through provider exports made
 * for this run. On success it publishes the show-views and library-created events and then raises
 * Completed. An InvalidOperationException from the create step raises Aborted and shows an error
 * dialog, and the finally block clears IsBusy after either outcome.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Properties;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CreateLibraryCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Each run gets fresh provider instances from these factories, and the using blocks in
        /// ExecuteAsync dispose them when the run ends.
        /// </summary>
        private readonly ExportFactory<ICreateUserDriveModulePresetLibraryProvider> _createLibFac;
        private readonly ExportFactory<ObjectNamingStrategyProvider> _namingProviderExporter;
        /// <summary>
        /// AllLibrariesViewModel is resolved the first time Value is read, during execution, not
        /// when this command is built.
        /// </summary>
        private readonly System.Lazy<AllLibrariesViewModel> _allLibrariesVm;

        [ImportingConstructor]
        public CreateLibraryCommand(IEventAggregator eventAggregator, System.Lazy<AllLibrariesViewModel> allLibrariesVm, ExportFactory<ICreateUserDriveModulePresetLibraryProvider> createLibFac, ExportFactory<ObjectNamingStrategyProvider> namingProviderExporter, DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
            _eventAggregator = eventAggregator;
            _createLibFac = createLibFac;
            _allLibrariesVm = allLibrariesVm;
            _namingProviderExporter = namingProviderExporter;
        }

        public event EventHandler CanExecuteChanged;
        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler Aborted;

        private bool _isBusy;

        /// <summary>
        /// Signals the beginning and ending of execution. When this value is True, this command
        /// cannot be executed.
        /// 
        /// Changing this value triggers <see cref="CanExecuteChanged"/> event.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Guarding on equality keeps the marshalled CanExecuteChanged from firing when the
                // value hasn't changed.
                if (_isBusy == value) { return; };
                _isBusy = value;
                // This property will be accessed by the UI thread, so force a marshal.
                SafeGuiInvoker.TryInvoke(() =>  MulticastEventer.CallAllAndCatch(CanExecuteChanged, this), logError: true);
            }
        }
        public bool CanExecute(object parameter)
        {
            return !_isBusy;
        }
        public async void Execute(object parameter)
        {
            // The command parameter is ignored. Awaiting ExecuteAsync means ICommand callers and
            // code that needs a Task share one path.
            await ExecuteAsync(null);
        }

        public async Task ExecuteAsync(object parameter)
        {
            IsBusy = true;
            MulticastEventer.CallAllAndCatch(Started, this);
            using (var creatorExport = _createLibFac.CreateExport())
            {
                using (var lnsExport = _namingProviderExporter.CreateExport())
                {
                    // Select is deferred, so the names are read only when NextName enumerates them
                    // on the worker thread.
                    var prohibitedNames = _allLibrariesVm.Value.ItemsOfTypeCopy<LibraryViewModel>().Select(i => i.Name);
                    // The localized default name is the base that NextName makes unique against
                    // the names already in use.
                    var newName = await Task.Run(() => lnsExport.Value.NextName(prohibitedNames, Properties.Resources.NewPresetDefaultName));

                    try
                    {
                        var provider = creatorExport.Value;
                        // The provider is captured before Task.Run so that the worker thread only
                        // calls Create, with the chosen name.
                        var lbrary = await Task.Run(() => provider.Create(newName));
                        // On success the libraries views are shown first, then the new library is
                        // published, and Completed is raised last.
                        _eventAggregator.GetEvent<ShowLibrariesViewsEvent>().Publish();
                        MulticastEventer.CallAllAndCatch(CanExecuteChanged, this);
                        _eventAggregator.GetEvent<UserLibraryCreatedEvent>().Publish(lbrary);
                        MulticastEventer.CallAllAndCatch(Completed, this);
                    }
                    catch (System.InvalidOperationException ex)
                    {
                        // Only InvalidOperationException is handled here. Aborted is raised before
                        // the dialog is awaited, and any other exception leaves ExecuteAsync after
                        // the finally block has run.
                        IsBusy = false;
                        MulticastEventer.CallAllAndCatch(CanExecuteChanged, this);
                        MulticastEventer.CallAllAndCatch(Aborted, this);
                        await _dialogProvider.ShowMessageAsync(Properties.Resources.UnableToCreateLib, Properties.Resources.TryAgainSoon);
                    }
                    finally
                    {
                        // Runs on both paths, so the command becomes executable again once
                        // creation finishes or fails with a handled error.
                        IsBusy = false;
                    }
                }
            }
        }
    }
}
