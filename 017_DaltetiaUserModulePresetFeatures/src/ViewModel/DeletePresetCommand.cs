/*
 * Deletes the preset in Target from its parent folder after a series of checks. The checks run in
 * order: the preset must be unlocked, its parent folder must be unlocked, and FolderTraverser must
 * find no locked folder starting from that parent. Each failed check shows a message and stops the
 * run. Only when every check passes does the user get a yes/no confirmation, and the preset is
 * removed only on an affirmative answer. CanExecute is false while Target is null.
 */
using Daltetia.ModuleConfig;
using System.ComponentModel.Composition;
using System;
using Daltetia.Host.Infrastructure.Providers;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(DeletePresetCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeletePresetCommand : ICommand
    {
        private readonly DialogProvider _dialogProvider;

        [ImportingConstructor]
        public DeletePresetCommand(DialogProvider dialogProvider)
        {
            this._dialogProvider = dialogProvider;
        }

        private PresetInfoViewModel _target;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return null != this._target;
        }

        public PresetInfoViewModel Target
        {
            get => this._target;
            set
            {
                this._target = value;
                this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Execute reads Target without a null check, so a caller must have a target set first, as
        /// CanExecute reports.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (this.Target.IsLocked)
            {
                await this._dialogProvider.ShowMessageAsync($"Cannot delete locked preset {this.Target.Name.Trim()}?", "Unlock it first, then try again.");
                return;
            }

            if (this.Target.Subject.Parent.IsLocked)
            {
                await this._dialogProvider.ShowMessageAsync($"Cannot delete preset {this.Target.Name.Trim()}?", "It's folder is locked.  Unlock it, then try again.");  
                return;
            }

            FolderTraverser tv = new FolderTraverser();
            // The traverser starts at the parent and takes the first folder matching IsLocked; a
            // non-null match names the locked folder in the message.
            Folder match = tv.FirstOrDefaultAntecedent(this.Target.Subject.Parent, f => f.IsLocked);
            if (null != match)
            {
                await this._dialogProvider.ShowMessageAsync($"Cannot delete preset {this.Target.Name.Trim()}?", $"Unlock the parent folder {match.Name.Trim()} first, then try again.");
                return;
            }

            MessageDialogResult res = await this._dialogProvider.ShowMessageAsync($"Delete preset [{this.Target.Name.Trim()}]?",
                                     "This action cannot be undone.  Are sure you want to continue?",
                                    MessageDialogStyle.AffirmativeAndNegative);

            // Only an explicit Affirmative goes on to delete; any other result cancels.
            if (MessageDialogResult.Affirmative != res)
                return;
            
            // Removal goes through the parent folder; the Target property still refers to the
            // removed view model afterwards.
            this.Target.Subject.Parent.Remove(this.Target.Subject);
        }
    }
}
