/*
 * Deletes a folder from its parent after the user confirms, and announces the deletion with
 * FolderDeletedEvent. The Target setter keeps the Ready/NotReady handlers on exactly the
 * connection of the target's root provider, and raises CanExecuteChanged. Those readiness events
 * re-raise it, so the command is enabled only while that library is ready. Execute shows a yes/no
 * dialog and acts only on an Affirmative answer.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Properties;
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(DeleteFolderCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteFolderCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eventAggregator;

        private Daltetia.ModuleConfig.Folder _target;
        IDriveModulePresetLibraryConnection _presetLibConnection;

        [ImportingConstructor]
        public DeleteFolderCommand(IEventAggregator eventAggregator, DialogProvider dialogProvider)
        {
            _eventAggregator = eventAggregator;
            _dialogProvider = dialogProvider;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)=>(_presetLibConnection != null) && (_presetLibConnection.IsReady);


        public Daltetia.ModuleConfig.Folder Target
        {
            get { return _target; }
            set
            {
                _target = value;

                // The old connection is released when the target is cleared or moves to a folder
                // in a different library. A folder in the same library keeps its existing
                // subscription.
                if (_presetLibConnection != null && _presetLibConnection != _target?.Root.Provider)
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // The field is null or already matches here, so handlers are added at most once
                // per connection.
                if (_target != null && _presetLibConnection != _target.Root.Provider)
                {
                    _presetLibConnection = _target.Root.Provider;
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                // This notifies on every assignment because the target changed even if the library
                // did not.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LibraryReadyChanged(object sender, EventArgs e)
        {
            // Readiness events only trigger a requery; CanExecute reads IsReady itself.
            SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this));
        }

        public async void Execute(object parameter)
        {
            // Target must be set, because its name is formatted into the dialog title before
            // anything else runs.
            var response = await _dialogProvider.ShowMessageAsync(
                string.Format(Resources.DeleteFolderMsgDialogTitle, Target.Name),
                Resources.CannotBeUndoneDialogMsg,
                MessageDialogStyle.AffirmativeAndNegative);

            // Negative or any other result leaves the folder in place and publishes nothing.
            if (response == MessageDialogResult.Affirmative)
            {
                // The folder is removed from its parent before the event goes out, so subscribers
                // see the tree without it.
                Target.Parent.Remove(Target);
                _eventAggregator.GetEvent<FolderDeletedEvent>().Publish(Target);
            }
        }
    }
}
