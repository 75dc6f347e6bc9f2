/*
 * Asks the user to confirm publishing the library held in Target, showing that library's name in
 * the dialog title. The command is always enabled and is a shared MEF part.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.OemModulePreset.Features.Module.Properties;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(PublishSelectedLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class PublishSelectedLibraryCommand : ICommand
    {
        DialogProvider _dialogProvider;

        #region Constructors

        [ImportingConstructor]
        public PublishSelectedLibraryCommand(DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
        }

        #endregion Constructors

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        #endregion ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Must be set before Execute runs, because Execute reads Target.Name with no null check.
        /// </summary>
        public LibraryViewModel Target { get; set; }

        /// <summary>
        /// Async void, so nothing awaits this method. The dialog uses the affirmative and negative
        /// styles, and only the affirmative answer is checked.
        /// </summary>
        public async void Execute(object parameter)
        {
            var response = await _dialogProvider.ShowMessageAsync(String.Format(Resources.PublishLibraryMessageTitle, Target.Name),
                                                     Resources.PublishLibraryMessageBody,
                                                     MessageDialogStyle.AffirmativeAndNegative);
            if (response == MessageDialogResult.Affirmative)
            {
            }
        }
    }
}
