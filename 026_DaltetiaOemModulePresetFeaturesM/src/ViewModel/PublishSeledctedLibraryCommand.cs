/*
 * Asks the user, through an imported dialog provider, to confirm publishing the library held in
 * Target, putting its name into the dialog title; Target must be set before Execute runs.
 */
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    using System;
    using System.ComponentModel.Composition;
    using Prism;

    using Daltetia.Host.Infrastructure.Providers;

    using MahApps.Metro.Controls.Dialogs;

    /// <summary>
    /// With Shared creation, every importer gets this one instance, so Target is shared between
    /// them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PublishSeledctedLibraryCommand : System.Windows.Input.ICommand
    {
        [Import]
        DialogProvider _dialogProvider;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public LibraryViewModel Target
        {
            get;
            set;
        }

        /// <summary>
        /// Because this is async void, a null Target throws when reading Name, and callers cannot
        /// await or catch that exception.
        /// </summary>
        public async void Execute(object parameter)
        {
            MessageDialogResult response = await
                _dialogProvider.ShowMessageAsync(
                string.Format(Properties.Resources.PublishLibraryMessageTitle, Target.Name),
                Properties.Resources.PublishLibraryMessageBody,
                MessageDialogStyle.AffirmativeAndNegative);

            if (response == MessageDialogResult.Affirmative)
            {
            }
        }
    }
}
