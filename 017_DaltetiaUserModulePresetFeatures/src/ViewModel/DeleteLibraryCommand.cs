/*
 * Deletes a user preset library, either to the recycle bin or permanently. Execute first checks
 * that the target's preset provider implements IPresetLibraryRemovable and shows a not-supported
 * message if it doesn't. Holding either Shift key selects permanent deletion, which changes the
 * dialog title, the message and the removal call. After an affirmative answer the library is
 * removed and LibraryDeletedEvent is published. An UnauthorizedAccessException from the removal is
 * shown as a message instead, and the event is not published.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Properties;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteLibraryCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public DeleteLibraryCommand(IEventAggregator eventAggregator, DialogProvider dialogProvider)
        {
            _eventAggregator = eventAggregator;
            _dialogProvider = dialogProvider;
        }
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Target must be assigned before Execute runs, because CanExecute doesn't look at it and
        /// Execute reads it at once.
        /// </summary>
        public LibraryViewModel Target { get; set; }

        public async void Execute(object parameter)
        {
            // A provider that doesn't implement the removal interface gets the formatted
            // not-supported message with the library name, and nothing is deleted.
            var remover = Target.PresetProvider as IPresetLibraryRemovable;
            if (remover == null)
            {
                await _dialogProvider.ShowMessageAsync(string.Format(Properties.Resources.DeleteLibNotSupported, Target.Name));
                return;
            }

            // The Shift state is read once, before the dialog opens. For example, a Shift+click
            // chooses permanent deletion even if Shift is released before the user answers.
            var permantelyDelete = Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
            var title = permantelyDelete
                ? string.Format(Properties.Resources.PermanentlyDeleteLibrary, Target.Name)
                : string.Format(Properties.Resources.DeleteLibrary, Target.Name);
            var message = permantelyDelete
                ? Properties.Resources.ActionCannotBUndone
                : Properties.Resources.LibraryPlacedInRecycleBin;
            var response = await _dialogProvider.ShowMessageAsync(title, message, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);

            if (response == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
            {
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

                    // This line is reached only after the removal call returns without throwing.
                    _eventAggregator.GetEvent<LibraryDeletedEvent>().Publish(Target);
                }
                catch (Daltetia.ModuleConfig.UnauthorizedAccessException ex)
                {
                    await _dialogProvider.ShowMessageAsync(ex.Message);
                }
            }
        }
    }
}
