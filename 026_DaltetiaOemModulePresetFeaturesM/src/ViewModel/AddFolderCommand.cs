/*
 * Adds a uniquely named subfolder under the chosen target folder. Before adding, it checks the
 * add-folder policy and shows any violations in a dialog. Setting TargetFolder moves the Ready and
 * NotReady subscriptions to the target's library connection, so CanExecute follows that library's
 * readiness. After the folder is added, FolderSelectedEvent is published with it.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Properties;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared makes one instance for the whole container, so TargetFolder and the library
    /// subscription are shared by every place that uses this command.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(AddFolderCommand))]
    internal sealed class AddFolderCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<ObjectNamingStrategyProvider> _nameFactory;
        private readonly IAddFolderPolicyProvider _addFolderPolicy;
        private readonly DialogProvider _dialogProvider;
        private Folder _targetFolder;
        private IDriveModulePresetLibraryConnection _presetLibConnection;

        [ImportingConstructor]
        public AddFolderCommand(DialogProvider dialogProvider, ExportFactory<ObjectNamingStrategyProvider> nameFactory, IEventAggregator eventAggregator, IAddFolderPolicyProvider addFolderPolicy)
        {
            _addFolderPolicy = addFolderPolicy;
            _nameFactory = nameFactory;
            _dialogProvider = dialogProvider;
            _eventAggregator = eventAggregator;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Executable only with a target folder whose library connection exists and reports
            // IsReady.
            return TargetFolder != null && _presetLibConnection != null && _presetLibConnection.IsReady;
        }

        public Folder TargetFolder
        {
            get { return _targetFolder; }
            set
            {
                _targetFolder = value;
                //Only clean up the old library if it is not the current library attached to the target folder...
                if (_presetLibConnection != null && (_targetFolder == null || _presetLibConnection != _targetFolder.Root.Provider))
                {
                    // Unsubscribes from the previous library when the target is cleared or moves
                    // to another library. The handlers are removed before the reference is
                    // dropped.
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                //...And only attach up if the new library is not already attached.
                if (_targetFolder != null && (_presetLibConnection != _targetFolder.Root.Provider))
                {
                    _presetLibConnection = _targetFolder.Root.Provider;
                    // Both readiness events use the same handler, because either change can flip
                    // CanExecute.
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                // Raised on every assignment, even when the library did not change.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void LibraryReadyChanged(object sender, EventArgs e)
        {
            // Readiness events re-raise CanExecuteChanged through SafeGuiInvoker.TryInvoke and
            // CallAllAndCatch, so bound controls query CanExecute again.
            SafeGuiInvoker.TryInvoke(() => CanExecuteChanged.CallAllAndCatch(this), true);
        }

        public async void Execute(object parameter)
        {
            // Only a null target is checked again here; library readiness is not.
            if (TargetFolder == null) return;
            var result = _addFolderPolicy.Parse(TargetFolder);
            if (!result.IsNoViolations)
            {
                await _dialogProvider.ShowMessageAsync(Resources.CannotAddFolderMsgDialogTitle, 
                    string.Join("\r\n", result.PolicyViolations));
                return;
            }
            // Only the names of direct subfolders are passed as taken, so NextName avoids clashes
            // with siblings alone.
            var prohibitedNames = TargetFolder.SubItems.OfType<Folder>().Select(i => i.Name);
            using (var nf = _nameFactory.CreateExport())
            {
                var nextName = nf.Value.NextName(prohibitedNames, Resources.FolderDefaultName);
                var newFolder = TargetFolder.AddFolder(nextName);
                // Published after the folder exists, so subscribers receive the new folder.
                _eventAggregator.GetEvent<FolderSelectedEvent>().Publish(newFolder);
            }
        }
    }
}
