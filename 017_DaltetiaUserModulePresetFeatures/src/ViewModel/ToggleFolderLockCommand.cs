/*
 * Toggles the lock on a target folder and exposes the lock state as a bindable IsLocked property.
 * Before locking, Execute uses FolderTraverser from the target to look for any folder whose direct
 * sub-items include an altered preset, and refuses with a message if one is found. Unlocking has
 * no check. Changing Target or toggling the lock raises PropertyChanged for IsLocked so that bound
 * views refresh.
 */
using Prism.Mvvm;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ToggleFolderLockCommand : BindableBase, ICommand
    {
        private Folder _subject;
        private readonly DialogProvider _dialogProvider;

        [ImportingConstructor]
        public ToggleFolderLockCommand(DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public bool IsLocked
        {
            get
            {
                // Reports false when no folder is assigned.
                return _subject != null && _subject.IsLocked;
            }
        }

        public Folder Target
        {
            get
            {
                return _subject;
            }
            set
            {
                // Reference equality skips the notification when the same folder is assigned
                // again.
                if (_subject == value)
                {
                    return;
                }
                _subject = value;
                RaisePropertyChanged("IsLocked");
            }
        }
        public async void Execute(object parameter)
        {
            var tv = new FolderTraverser();
            // If we are about to LOCK the folder, we need to verify that all the files are marked as saved,
            // otherwise we will put the user in a state that they cannot save their work.
            if (!Target.IsLocked)
            {
                // For example, if one folder in the search holds a DriveModulePresetInfo with
                // IsAltered true, the match is not empty and the lock is refused.
                var match = tv.Where(Target, f => f.SubItems.OfType<DriveModulePresetInfo>().Any(ps => ps.IsAltered));
                if (match.Any())
                {
                    await _dialogProvider.ShowMessageAsync("Cannot lock folder containing unsaved presets", "You must save presets before locking folder.");
                    return;
                }
            }
            // Target must be set, because CanExecute is always true and the folder is used without
            // a null check. IsLocked is computed from the folder, so its change notification is
            // raised here by hand.
            Target.IsLocked = !Target.IsLocked;
            RaisePropertyChanged("IsLocked");
        }
    }
}
