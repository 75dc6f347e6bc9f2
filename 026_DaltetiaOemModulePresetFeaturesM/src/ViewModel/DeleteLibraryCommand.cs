/*
 * Deletes a preset library after confirmation, either into the recycle bin or permanently when
 * Shift is held. The Target setter tracks the library's root provider connection so that
 * CanExecute follows its IsReady state. Execute first checks that the library's PresetProvider
 * implements IPresetLibraryRemovable and reports when it does not. It reads the Shift keys, builds
 * a matching dialog and runs the chosen removal. It then publishes LibraryDeletedEvent.
 * Access-denied errors are shown to the user and other failures are logged.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Events;
using Resources = Daltetia.OemModulePreset.Features.Module.Properties.Resources;
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(DeleteLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteLibraryCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eventAggregator;

        private LibraryViewModel _target;
        /// <summary>
        /// This is null while Target is null. Otherwise it is the target library's root provider,
        /// with the readiness handlers attached once.
        /// </summary>
        IDriveModulePresetLibraryConnection _presetLibConnection;

        [ImportingConstructor]
        public DeleteLibraryCommand(IEventAggregator eventAggregator, DialogProvider dialogProvider)
        {
            _eventAggregator = eventAggregator;
            _dialogProvider = dialogProvider;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// CanExecute is disabled until a target is set and its library connection reports ready.
        /// </summary>
        public bool CanExecute(object parameter) => (_presetLibConnection != null) && (_presetLibConnection.IsReady);


        public LibraryViewModel Target
        {
            get { return _target; }
            set
            {
                _target = value;

                // The handlers are unhooked when the target is cleared or belongs to another
                // connection, so none are left on a stale one.
                if (_presetLibConnection != null && (_target == null || _presetLibConnection != _target.Subject.Root.Provider))
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // This subscribes only after the field was cleared, which keeps the handler pair
                // on one connection at a time.
                if (_target != null && _presetLibConnection != _target.Subject.Root.Provider)
                {
                    _presetLibConnection = _target.Subject.Root.Provider;
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void LibraryReadyChanged(object sender, EventArgs e)
        {
            // Both readiness events just ask listeners to re-query CanExecute.
            SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this));
        }

        public async void Execute(object parameter)
        {
            // Provider must first support interface:
            var remover = Target.PresetProvider as IPresetLibraryRemovable;

            // Without the removable interface the user is told that deletion is unsupported, and
            // no confirmation is shown.
            if (remover == null)
            {
                await _dialogProvider.ShowMessageAsync(
                    string.Format(Resources.DeleteLibNotSupported, Target.Name));
                return;
            }

            // Holding Shift deletes permanently instead of recycling:
            bool permantelyDelete = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);

            // Shift is read once, before the dialog opens, so the mode cannot change while the
            // user answers. Title and message both follow the same captured flag.
            string title = permantelyDelete
                ? string.Format(Resources.PermanentlyDeleteLibrary, Target.Name)
                : string.Format(Resources.DeleteLibrary, Target.Name);


            string message = permantelyDelete
                ? Resources.ActionCannotBUndone
                : Resources.LibraryPlacedInRecycleBin;

            // The Affirmative/Negative dialog is the only gate before an irreversible or
            // recycle-bin removal.
            var response = await _dialogProvider.ShowMessageAsync(
                title,
                message,
                MessageDialogStyle.AffirmativeAndNegative);

            // Exit if negative:
            if (response == MessageDialogResult.Affirmative)
            {
                // LibraryDeletedEvent is published only when the removal call returns without
                // throwing.
                try
                {
                    if (permantelyDelete)
                    {
                        remover.PermanentlyDelete();
                    }
                    else
                    {
                        remover.MoveToRecycleBin();
                    }

                    // Notify program:
                    _eventAggregator.GetEvent<LibraryDeletedEvent>().Publish(Target);
                }
                catch (Daltetia.ModuleConfig.UnauthorizedAccessException ex)
                {
                    // This is the module's UnauthorizedAccessException; its message goes straight
                    // into a dialog and no deletion event is sent.
                    await _dialogProvider.ShowMessageAsync(ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other failure is logged as an InsertExceptionEvent and is not rethrown,
                    // so the async void method ends quietly.
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo{Exception = ex, Details = "OEM DeleteLibraryCommand deleting library '" + Target?.Name + "'", Title = ex.Message});
                }

            }

        }

    }
}
