/*
 * A lock command that can never run: CanExecute and IsLocked are always false, and Execute does
 * nothing. It offers the same IsLocked and ICommand shape as ToggleFolderLockCommand with locking
 * turned off.
 */
using Prism.Mvvm;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DisabledLockCommand : BindableBase, ICommand
    {
        /// <summary>
        /// No member raises this event, so bound controls keep the disabled state they read first.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return false;
        }

        public bool IsLocked { get { return false; } }

        public async void Execute(object parameter)
        {
        }
    }
}
