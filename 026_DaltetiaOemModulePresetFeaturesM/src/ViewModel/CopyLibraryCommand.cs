/*
 * Puts a reference to the Target library on the clipboard as a LibraryCopySource tagged
 * LibrarySource.Oem, using CopyBinaryDataToClipboardProvider. IsBusy is true only around the copy,
 * and each change raises CanExecuteChanged. This disables the command while a copy is in progress.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Input;
using Daltetia.ModuleConfig;
using Daltetia.Host.Infrastructure.Serializeable;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(CopyLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CopyLibraryCommand : ICommand
    {
        private bool _isBusy;
        /// <inheritdoc />
        public event EventHandler CanExecuteChanged;

        /// <inheritdoc />
        public bool CanExecute(object parameter) => !_isBusy;

        /// <summary>
        /// The caller sets this before executing. When it is null, Execute does nothing.
        /// </summary>
        public LibraryViewModel Target { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Assigning the same value is ignored, so listeners hear only real transitions.
                if (_isBusy == value)
                    return;

                _isBusy = value;
                CanExecuteChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <inheritdoc />
        public async void Execute(object parameter)
        {
            if (Target == null)
                return;

            IsBusy = true;

            // The library id and file location both come from the target's provider, which
            // identifies the library for a later paste.
            var copySource = new LibraryCopySource
                { Source = LibrarySource.Oem, LibraryId = Target.Subject.Provider.LibraryId, Location = Target.Subject.Provider.FilePath };

            var clippy = new Host.Infrastructure.Providers.CopyBinaryDataToClipboardProvider();
            clippy.SetData(copySource);

            IsBusy = false;
        }
    }
}
