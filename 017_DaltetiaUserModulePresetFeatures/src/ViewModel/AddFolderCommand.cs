/*
 * Command that adds a uniquely named subfolder to TargetFolder and then publishes that new folder
 * as selected. Setting TargetFolder raises CanExecuteChanged. Execute first checks the add-folder
 * policy and shows any violations in a dialog; otherwise it picks a free name and adds the folder.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared part, so TargetFolder is a single piece of state seen by every importer of this
    /// command.
    /// </summary>
    [Export(typeof(AddFolderCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddFolderCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<ObjectNamingStrategyProvider> _nameFactory;
        private readonly IAddFolderPolicyProvider _addFolderPolicy;
        private readonly DialogProvider _dialogProvider;
        private Folder _targetFolder;

        [ImportingConstructor]
        public AddFolderCommand(IEventAggregator eventAggregator, ExportFactory<ObjectNamingStrategyProvider> nameFactory, IAddFolderPolicyProvider addFolderPolicy, DialogProvider dialogProvider)
        {
            _eventAggregator = eventAggregator;
            _nameFactory = nameFactory;
            _addFolderPolicy = addFolderPolicy;
            _dialogProvider = dialogProvider;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => TargetFolder != null;
        public Folder TargetFolder
        {
            get => _targetFolder;
            set
            {
                _targetFolder = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// async void to satisfy ICommand.Execute; only the violation dialog is awaited.
        /// </summary>
        public async void Execute(object parameter)
        {
            // Repeats the CanExecute check, because callers can invoke Execute directly.
            if (TargetFolder == null) return;

            AddFolderPoliciesResult result = _addFolderPolicy.Parse(TargetFolder);
            if (!result.IsNoViolations)
            {
                // Lists the violations one per line, joined with CRLF.
                await _dialogProvider.ShowMessageAsync("Cannot add folder", string.Join("\r\n", result.PolicyViolations));
                return;
            }
            // Only names of direct child folders are excluded, so a non-folder item may share the
            // new name. The query is lazy and is evaluated by NextName.
            IEnumerable<string> prohibitedNames = TargetFolder.SubItems.OfType<Folder>().Select(i => i.Name);
            using (var provider = _nameFactory.CreateExport())
            {
                // Starts from the resource default name; the provider returns a name not in
                // prohibitedNames.
                string nextName = provider.Value.NextName(prohibitedNames, Properties.Resources.FolderDefaultName);
                Folder newFolder = TargetFolder.AddFolder(nextName, false);
                // Publishes the new folder so listeners can select it.
                _eventAggregator.GetEvent<Events.FolderSelectedEvent>().Publish(newFolder);
            }
        }
    }
}
