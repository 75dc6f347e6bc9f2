/*
 * Deletes a target folder once it has been checked and confirmed. Execute refuses with a message
 * if any ancestor of the folder is locked. Otherwise it asks for confirmation and, on an
 * affirmative answer, removes the folder from its parent and publishes FolderDeletedEvent with
 * that folder. CanExecute follows whether TargetFolder is set, and the setter raises
 * CanExecuteChanged so that bound controls refresh.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Events;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteFolderCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eventAggregator;
        private Folder _targetFolder;

        [ImportingConstructor]
        public DeleteFolderCommand(DialogProvider dialogProvider, IEventAggregator eventAggregator)
        {
            _dialogProvider = dialogProvider;
            _eventAggregator = eventAggregator;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null target disables the command. Execute also checks for null because it can be
            // called without CanExecute.
            return _targetFolder != null;
        }

        public Folder TargetFolder
        {
            get { return _targetFolder; }
            set
            {
                _targetFolder = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public async void Execute(object parameter)
        {
            if (TargetFolder == null) { return; }

            var tv = new FolderTraverser();
            // The search starts at Parent, so the lock on the target folder itself is not passed
            // to this check, only the chain above it.
            var match = tv.FirstOrDefaultAntecedent(TargetFolder.Parent, f => f.IsLocked);
            if (match != null)
            {
                await _dialogProvider.ShowMessageAsync("Cannot delete folder " + TargetFolder.Name + "?", "This folder cannot be deleted because a parent folder is locked.  Unlock this folder first, then try again.");
                return;
            }

            // Any answer other than Affirmative, including dismissing the dialog, leaves the
            // folder in place.
            var response = await _dialogProvider.ShowMessageAsync("Delete folder " + TargetFolder.Name + "?", "This action cannot be undone.  Are your sure you want to do this?", MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);
            if (response == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
            {
                // The folder is removed first, so FolderDeletedEvent subscribers receive a folder
                // that is already detached from its parent.
                TargetFolder.Parent.Remove(TargetFolder);
                _eventAggregator.GetEvent<FolderDeletedEvent>().Publish(TargetFolder);
            }
        }
    }
}
