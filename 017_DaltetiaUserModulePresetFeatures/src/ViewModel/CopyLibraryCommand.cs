/*
 * Puts a reference to the target user library on the clipboard so that a later paste can find the
 * library again. Execute fills a LibraryCopySource with the library's id and file path, taken from
 * Target.Subject.Provider, and hands it to a clipboard provider. IsBusy is set around this work.
 * With no Target set, nothing happens.
 */
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Serializeable;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CopyLibraryCommand : ICommand
    {
        private bool _isBusy;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return !_isBusy;
        }

        public LibraryViewModel Target { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Only a real change raises CanExecuteChanged, so assigning the same value twice
                // doesn't make bound controls query CanExecute again.
                if (_isBusy == value) return;
                _isBusy = value;
                CanExecuteChanged?.Invoke(this, new EventArgs());
            }
        }

        public async void Execute(object parameter)
        {
            if (Target == null) { return; }
            IsBusy = true;

            // Marking the source as User sends it to the User branch of PasteRepositoryCommand,
            // which matches Location against user library file paths, ignoring case.
            var copySource = new LibraryCopySource
            {
                Source = LibrarySource.User,
                LibraryId = Target.Subject.Provider.LibraryId,
                Location = Target.Subject.Provider.FilePath
            };

            var clippy = new CopyBinaryDataToClipboardProvider();
            clippy.SetData(copySource);
            IsBusy = false;
        }
    }
}
