/*
 * Tracks the library last selected in the browser and exposes its info text and file path for
 * display. Selection events replace the library; a deletion event clears it only when the deleted
 * library is the one shown.
 */
using System;
using System.ComponentModel.Composition;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Events;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The properties of the library last selected in the library browser.
    /// </summary>
    [Export(typeof(SelectedLibraryInfoViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectedLibraryInfoViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private LibraryViewModel _library;

        [ImportingConstructor]
        internal SelectedLibraryInfoViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Subscribe(LibrarySelected, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LibraryDeletedEvent>().Subscribe(LibraryDeleted, ThreadOption.UIThread);
        }

        public LibraryViewModel Library
        {
            get => _library;
            private set
            {
                // Info and FilePath are computed from the library, so they are raised with it.
                SetProperty(ref _library, value);
                RaisePropertyChanged(nameof(Info));
                RaisePropertyChanged(nameof(FilePath));
            }
        }

        /// <summary>
        /// Null when no library is selected or its provider is not a library connection.
        /// </summary>
        public string Info => (_library?.PresetProvider as IDriveModulePresetLibraryConnection)?.Info;

        public string FilePath => (_library?.PresetProvider as IDriveModulePresetLibraryConnection)?.FilePath;

        private void LibrarySelected(LibraryViewModel library) => Library = library;

        private void LibraryDeleted(LibraryViewModel library)
        {
            // Compared by reference, so deleting another library leaves the display untouched.
            if (library == _library) Library = null;
        }

        public void Dispose()
        {
            // Both subscriptions are removed so the shared instance holds no handlers after
            // disposal.
            _eventAggregator.GetEvent<LibrarySelectedEvent>().Unsubscribe(LibrarySelected);
            _eventAggregator.GetEvent<LibraryDeletedEvent>().Unsubscribe(LibraryDeleted);
        }
    }
}
