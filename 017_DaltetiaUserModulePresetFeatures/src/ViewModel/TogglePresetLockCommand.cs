/*
 * Flips the lock state of the preset in Target. Through BindableBase it raises change notification
 * for IsLocked both when the target changes and after each toggle.
 */
using Daltetia.ModuleConfig;
using Prism.Mvvm;
using System.ComponentModel.Composition;
using System;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(TogglePresetLockCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TogglePresetLockCommand
        : BindableBase, ICommand
    {
        private DriveModulePresetInfo _subject;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// With no target this reads false instead of throwing.
        /// </summary>
        public bool IsLocked => this._subject is not null && this._subject.IsLocked;

        public DriveModulePresetInfo Target
        {
            get => this._subject;
            set
            {
                // Setting the same reference again raises no notification.
                if (object.ReferenceEquals(this._subject, value))
                    return;

                this._subject = value;
                this.RaisePropertyChanged(nameof(this.IsLocked));
            }
        }

        public async void Execute(object parameter)
        {
            // CanExecute is always true, so Execute assumes Target is set; a null Target throws
            // here.
            this.Target.IsLocked = !this.Target.IsLocked;
            this.RaisePropertyChanged(nameof(this.IsLocked));
        }

    }
}
