/*
 * Drives a toolbar over a preset repository tree. Prism events report which folder, preset or
 * library is selected, and on each one the class points a set of injected command objects at that
 * item. It also changes which command DeleteCommand, CopyCommand and ToggleLockItemCommand expose.
 * PathText, IsDeviceFolder and CurrentSortOrder are refreshed from the same selection so bound
 * views follow it. ConvertFolderCommand switches the selected folder between device and normal
 * mode after a policy check, then republishes the folder-selected event so every subscriber, this
 * class included, reads the folder again. Handlers attached in the constructor and on the selected
 * items are detached in Dispose.
 */
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.UserModulePreset.Features.Module.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Daltetia.UserModulePreset.Features.Module.Providers;
using System.Collections.ObjectModel;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The shared creation policy gives every importer in the container the same instance, so all
    /// of them see the same command targets and selection state.
    /// </summary>
    [Export(typeof(RepositoryToolbarViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryToolbarViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eva;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;

        /// <summary>
        /// Until the first selection event arrives, DeleteCommand, ExportCommand, CopyCommand and
        /// PublishLibraryCommand are null. Only ToggleLockItemCommand starts out set, on
        /// DisabledCommand.
        /// </summary>
        [ImportingConstructor]
        public RepositoryToolbarViewModel(
            ExportFactory<AddModuleConfigItemFactory> addModuleConfigItemFactory,
            IEventAggregator eventAggregator,
            PinnedDeviceMemoryState pinnedDeviceMemoryState,
            DeleteFolderCommand deleteFolderCommand,
            DeletePresetCommand deletePresetCommand,
            DeleteLibraryCommand deleteLibraryCommand,
            DialogProvider dialogProvider,
            CreateLibraryCommand newLibraryCommand,
            AddNewPresetCommand addPresetCommand,
            AddFolderCommand addFolderCommand,
            TogglePresetLockCommand togglePresetLockCommand,
            ToggleFolderLockCommand toggleFolderLockCommand,
            CopyFolderCommand copyFolderCommand,
            CopyLibraryCommand copyLibraryCommand,
            CopyPresetCommand copyPresetCommand,
            PasteRepositoryCommand pasteRepositoryCommand,
            ExportFactory<IToDeviceFolderPolicyProvider> toDeviceFolderPolicyRules,
            ExportFactory<IToNormalFolderPolicyProvider> toNormalFolderPolicy,
            UserImportPresetLibraryCommand importLibraryCommand,
            ConvertToOemRepoCommand convertToOemRepoCommand,
            UserExportPresetLibraryCommand exportLibraryCommand,
            UserSortLibraryCommand userSortLibraryCommand,
            [Import("clustered.contigous.slot.renumbering")] ExportFactory<ISlotRenumberingProvider> slotRenumberingProvider)
        {
            ImportLibraryCommand = importLibraryCommand;
            ConvertToOemRepoCommand = convertToOemRepoCommand;
            ExportLibraryCommand = exportLibraryCommand;
            UserSortLibraryCommand = userSortLibraryCommand;
            // Starts as Unsorted and is replaced by the sort command's reported order on the first
            // selection.
            _currentSortOrder = DevicePresetFolderSortTypeEnum.Unsorted;
            _deleteFolderCommand = deleteFolderCommand;
            _deletePresetCommand = deletePresetCommand;
            _deleteLibraryCommand = deleteLibraryCommand;
            _dialogProvider = dialogProvider;
            _newLibraryCommand = newLibraryCommand;
            _addPresetCommand = addPresetCommand;
            _addFolderCommand = addFolderCommand;
            _togglePresetLockCommand = togglePresetLockCommand;
            _toggleFolderLockCommand = toggleFolderLockCommand;
            _copyFolderCommand = copyFolderCommand;
            _copyLibraryCommand = copyLibraryCommand;
            _copyPresetCommand = copyPresetCommand;
            _pasteRepositoryCommand = pasteRepositoryCommand;
            _toDeviceFolderPolicyRules = toDeviceFolderPolicyRules;
            _toNormalFolderPolicy = toNormalFolderPolicy;
            _slotRenumberingProvider = slotRenumberingProvider;

            // The collection is built from Create's result before the export lifetime is disposed
            // at the end of the using block.
            using (var exportLifetime = addModuleConfigItemFactory.CreateExport())
            {
                AddModuleItems = new ObservableCollection<AddModuleConfigItem>(exportLifetime.Value.Create(8));
            }
            // FirstOrDefault leaves SelectedConfigItem null when the factory produced no items.
            SelectedConfigItem = AddModuleItems.FirstOrDefault();

            DisabledCommand = new DisabledLockCommand();

            ToggleLockItemCommand = DisabledCommand;
            // The async lambda lets Execute return at the first await, so a conversion that shows
            // a dialog finishes after the command call has returned.
            _convertFolderCommand = new DelegateCommand(async () => await ConvertSelectedFolder());

            _eva = eventAggregator;
            _pinnedDeviceMemoryState = pinnedDeviceMemoryState;
            // A pinned-memory selection change only re-raises IsEnabled; the handler ignores both
            // the sender and the event argument.
            _pinnedDeviceMemoryState.SelectionChanged += PinnedMemory_SelectionChanged;
            // ThreadOption.UIThread delivers the handlers on the UI thread, which is needed
            // because they set bound properties. The compiler picks the Selected overload that
            // matches each event's payload type.
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(Selected, ThreadOption.UIThread);
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(Selected, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(Selected, ThreadOption.UIThread);
        }

        private void PinnedMemory_SelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
        {
            this.RaisePropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Checks the conversion policy for the direction opposite to the folder's current mode.
        /// Changes are applied only when there are no violations; otherwise the violations are
        /// shown and the folder is left untouched.
        /// </summary>
        private async Task ConvertSelectedFolder()
        {
            // _selectedFolder stays null until a folder, preset or library has been selected, so
            // there is nothing to convert yet.
            if (_selectedFolder is null)
            {
                return;
            }

            if (_selectedFolder.IsDeviceFolder)
            {
                using (var toNormalRuleContainer = _toNormalFolderPolicy.CreateExport())
                {
                    // The same value of 50 is passed to both policy parsers and to the slot
                    // renumbering.
                    var parseResult = toNormalRuleContainer.Value.Parse(_selectedFolder, 50);
                    if (parseResult.IsNoViolations)
                    {
                        // Presets with blank or whitespace-only names are gathered into a list
                        // first, so the folder is not modified while SubItems is still being
                        // enumerated.
                        var presetsToRemove = _selectedFolder.SubItems.OfType<DriveModulePresetInfo>()
                              .Where(d => string.IsNullOrWhiteSpace(d.Name)).ToList();
                        _selectedFolder.RemoveAll(presetsToRemove);

                        // The folder's flag and this view model's IsDeviceFolder are separate
                        // values, so both must be set; skipping the second would leave bound views
                        // showing the old mode.
                        _selectedFolder.IsDeviceFolder = false;
                        IsDeviceFolder = false;
                        // Republishing reruns Selected(Folder) here and in other subscribers. That
                        // refreshes PathText: a folder that is now normal shows its name instead
                        // of empty text.
                        _eva.GetEvent<FolderSelectedEvent>().Publish(_selectedFolder);
                    }
                    else
                    {
                        // Violations are joined with CRLF, so each one appears on its own line of
                        // the message.
                        await _dialogProvider.ShowMessageAsync("Cannot convert folder", string.Join("\r\n", parseResult.PolicyViolations));
                    }
                }
            }
            else
            {
                using (var toDeviceFolderPolicy = _toDeviceFolderPolicyRules.CreateExport())
                {
                    var parseResult = toDeviceFolderPolicy.Value.Parse(_selectedFolder, 50);
                    if (parseResult.IsNoViolations)
                    {
                        // Renumbering runs only after the policy passes and before the flag is
                        // set, so subscribers see the new slot numbers by the time the folder
                        // reports itself as a device folder.
                        using (var slot = _slotRenumberingProvider.CreateExport())
                        {
                            slot.Value.Execute(_selectedFolder, 50);
                        }

                        _selectedFolder.IsDeviceFolder = true;
                        IsDeviceFolder = true;
                        _eva.GetEvent<FolderSelectedEvent>().Publish(_selectedFolder);
                    }
                    else
                    {
                        await _dialogProvider.ShowMessageAsync("Cannot convert folder", string.Join("\r\n", parseResult.PolicyViolations));
                    }
                }
            }
        }

        public ICommand NewFolderCommand => _addFolderCommand;

        public ICommand NewPresetCommand => _addPresetCommand;

        /// <summary>
        /// DeleteCommand, ExportCommand, CopyCommand and PublishLibraryCommand are settable so
        /// selection handlers and Reset can swap implementations. SetProperty raises change
        /// notification so bound buttons rebind to the new command.
        /// </summary>
        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set => SetProperty(ref _deleteCommand, value);
        }

        public ICommand ExportCommand
        {
            get => _exportCommand;
            set => SetProperty(ref _exportCommand, value);
        }

        public ICommand CopyCommand
        {
            get => _copyCommand;
            set => SetProperty(ref _copyCommand, value);
        }

        public ICommand PasteCommand => _pasteRepositoryCommand;

        public ICommand NewLibraryCommand => _newLibraryCommand;

        public UserImportPresetLibraryCommand ImportLibraryCommand { get; }

        public ConvertToOemRepoCommand ConvertToOemRepoCommand { get; }


        public UserExportPresetLibraryCommand ExportLibraryCommand { get; }

        /// <summary>
        /// Private, so views reach sorting only through SortCommand, which also refreshes
        /// CurrentSortOrder afterwards.
        /// </summary>
        private UserSortLibraryCommand UserSortLibraryCommand { get; }

        private DevicePresetFolderSortTypeEnum _currentSortOrder;

        public DevicePresetFolderSortTypeEnum CurrentSortOrder
        {
            get => _currentSortOrder;
            set => SetProperty(ref _currentSortOrder, value);
        }

        public ICommand ConvertFolderCommand => _convertFolderCommand;

        public ICommand PublishLibraryCommand
        {
            get => _publishLibraryCommand;
            set => SetProperty(ref _publishLibraryCommand, value);
        }

        public ICommand ToggleLockItemCommand
        {
            get => _toggleLockItemCommand;
            private set => SetProperty(ref _toggleLockItemCommand, value);
        }

        public ICommand DuplicateLibraryCommand
        {
            get => _duplicateLibraryCommand;
            private set => SetProperty(ref _duplicateLibraryCommand, value);
        }

        public ICommand SortCommand
        {
            get
            {
                // A new DelegateCommand is built on every read. It passes null as the parameter to
                // the sort command and then reads back the order that command now reports.
                return new DelegateCommand(() =>
                {
                    UserSortLibraryCommand.Execute(null);
                    CurrentSortOrder = UserSortLibraryCommand.GetCurrentSortOrder();
                });
            }
        }

        public string PathText
        {
            get => _pathText;
            set => SetProperty(ref _pathText, value);
        }

        /// <summary>
        /// The private setter means only the selection handlers and ConvertSelectedFolder change
        /// this value, copying it from the selected folder's own flag.
        /// </summary>
        public bool IsDeviceFolder
        {
            get => _IsDeviceFolder;
            private set => SetProperty(ref _IsDeviceFolder, value);
        }

        private bool _IsDeviceFolder;
        private string _pathText;
        private Folder _selectedFolder;
        private LibraryViewModel _selectedLibrary;
        private readonly DeleteFolderCommand _deleteFolderCommand;
        private readonly DeletePresetCommand _deletePresetCommand;
        private readonly DeleteLibraryCommand _deleteLibraryCommand;
        private readonly DialogProvider _dialogProvider;
        private readonly CreateLibraryCommand _newLibraryCommand;
        private readonly AddNewPresetCommand _addPresetCommand;
        private readonly AddFolderCommand _addFolderCommand;
        private readonly TogglePresetLockCommand _togglePresetLockCommand;
        private readonly ToggleFolderLockCommand _toggleFolderLockCommand;
        private readonly CopyFolderCommand _copyFolderCommand;
        private readonly CopyLibraryCommand _copyLibraryCommand;
        private readonly CopyPresetCommand _copyPresetCommand;
        private readonly PasteRepositoryCommand _pasteRepositoryCommand;
        private readonly ExportFactory<IToDeviceFolderPolicyProvider> _toDeviceFolderPolicyRules;
        private readonly ExportFactory<IToNormalFolderPolicyProvider> _toNormalFolderPolicy;
        private readonly ExportFactory<ISlotRenumberingProvider> _slotRenumberingProvider;

        /// <summary>
        /// True only while the pinned device memory state holds no model;
        /// PinnedMemory_SelectionChanged raises its change notification.
        /// </summary>
        public bool IsEnabled => _pinnedDeviceMemoryState.Model is null && _pinnedDeviceMemoryState.Model is null;

        public ObservableCollection<AddModuleConfigItem> AddModuleItems { get; }

        public AddModuleConfigItem SelectedConfigItem
        {
            get => _selectedConfigItem;
            set => SetProperty(ref _selectedConfigItem, value);
        }

        /// <summary>
        /// With no export target, the null-conditional chain yields "Export  to file", with a
        /// double space. Each Selected overload raises this property after retargeting the export
        /// command.
        /// </summary>
        public string ExportToolTip => "Export " + ExportLibraryCommand?.Target?.Name + " to file";

        public ICommand DisabledCommand { get; }

        /// <summary>
        /// Null until a library is selected. Later folder or preset selections do not change
        /// _selectedLibrary, so this keeps reflecting the last library chosen.
        /// </summary>
        public IDriveModulePresetLibraryConnection SelectedLibraryProvider => _selectedLibrary?.Subject.Root.Provider;

        /// <summary>
        /// False when there is no provider, or when the provider does not implement
        /// IPresetLibraryReadOnly.
        /// </summary>
        public bool IsReadOnly => (SelectedLibraryProvider as IPresetLibraryReadOnly)?.IsReadOnly == true;

        /// <summary>
        /// Only delete, export and publish go to DisabledCommand; CopyCommand and
        /// ToggleLockItemCommand keep whatever the last selection set.
        /// </summary>
        public void Reset()
        {
            DeleteCommand = DisabledCommand;
            ExportCommand = DisabledCommand;
            PublishLibraryCommand = DisabledCommand;
        }

        private static string PathTextForFolder(Folder folder)
        {
            // Device folders show empty path text and other folders show their name, so a folder
            // named Drums shows "Drums" only while it is a normal folder.
            return folder.IsDeviceFolder ? string.Empty : folder.Name;
        }

        /// <summary>
        /// Reacts only to Name changes and reads _selectedFolder rather than the sender, so it
        /// relies on being attached to the current selection only.
        /// </summary>
        private void SelectedFolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Folder.Name))
            {
                PathText = PathTextForFolder(_selectedFolder);
            }
        }

        private void SelectedLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LibraryViewModel.Name))
            {
                PathText = _selectedLibrary.Name;
            }
        }

        /// <summary>
        /// Detaches from the previously selected library and folder before a new selection
        /// attaches. Without this, renaming an old item would still overwrite PathText.
        /// </summary>
        private void Unsubscribe()
        {
            if (_selectedLibrary is not null)
            {
                _selectedLibrary.PropertyChanged -= SelectedLibrary_PropertyChanged;
            }

            if (_selectedFolder is not null)
            {
                _selectedFolder.PropertyChanged -= SelectedFolder_PropertyChanged;
            }
        }

        /// <summary>
        /// Library-level commands target obj, while folder-level commands target the library's
        /// root. obj must not be null, since it is dereferenced immediately.
        /// </summary>
        private void Selected(LibraryViewModel obj)
        {
            Unsubscribe();
            _selectedLibrary = obj;
            _selectedLibrary.PropertyChanged += SelectedLibrary_PropertyChanged;
            PathText = obj.Name;
            _deleteLibraryCommand.Target = obj;
            DeleteCommand = _deleteLibraryCommand;
            ToggleLockItemCommand = DisabledCommand;
            // New presets go into obj.Subject, while new folders and pastes go into its Root.
            _addPresetCommand.TargetFolder = obj.Subject;
            _addFolderCommand.TargetFolder = obj.Subject.Root;
            CopyCommand = _copyLibraryCommand;
            _copyLibraryCommand.Target = obj;
            _pasteRepositoryCommand.Target = obj.Subject.Root;
            // The root becomes the selected folder, so ConvertFolderCommand acts on the library's
            // root after a library is selected.
            _selectedFolder = obj.Subject.Root;
            IsDeviceFolder = _selectedFolder.IsDeviceFolder;
            ExportLibraryCommand.Target = obj.Subject;
            UserSortLibraryCommand.TargetFolder = obj.Subject.Root;
            CurrentSortOrder = UserSortLibraryCommand.GetCurrentSortOrder();
            ConvertToOemRepoCommand.Target = obj;
            // These three properties are computed rather than stored, so their notifications are
            // raised by hand once the library has changed.
            RaisePropertyChanged(nameof(SelectedLibraryProvider));
            RaisePropertyChanged(nameof(IsReadOnly));
            RaisePropertyChanged(nameof(ExportToolTip));
        }

        /// <summary>
        /// All folder-scoped commands and the lock toggle target obj, and DeleteCommand and
        /// CopyCommand switch to their folder variants.
        /// </summary>
        private void Selected(Folder obj)
        {
            Unsubscribe();
            _selectedFolder = obj;
            _selectedFolder.PropertyChanged += SelectedFolder_PropertyChanged;
            PathText = PathTextForFolder(obj);
            IsDeviceFolder = _selectedFolder.IsDeviceFolder;
            _addFolderCommand.TargetFolder = obj;
            _deleteFolderCommand.TargetFolder = obj;
            _addPresetCommand.TargetFolder = obj;
            _pasteRepositoryCommand.Target = obj;
            UserSortLibraryCommand.TargetFolder = obj;
            // The sort order is read only after TargetFolder is set, so it reflects the newly
            // selected folder.
            CurrentSortOrder = UserSortLibraryCommand.GetCurrentSortOrder();
            DeleteCommand = _deleteFolderCommand;
            CopyCommand = _copyFolderCommand;
            _copyFolderCommand.TargetFolder = obj;
            _toggleFolderLockCommand.Target = obj;
            ToggleLockItemCommand = _toggleFolderLockCommand;
            ExportLibraryCommand.Target = obj;
            RaisePropertyChanged(nameof(ExportToolTip));
        }

        /// <summary>
        /// Preset commands target obj, while add, paste and sort target the preset's parent folder.
        /// That parent also becomes the folder ConvertFolderCommand acts on, and it sets
        /// IsDeviceFolder.
        /// </summary>
        private void Selected(PresetInfoViewModel obj)
        {
            _deletePresetCommand.Target = obj;
            DeleteCommand = _deletePresetCommand;
            _togglePresetLockCommand.Target = obj.Subject;
            ToggleLockItemCommand = _togglePresetLockCommand;
            _selectedFolder = obj.Subject.Parent;
            CopyCommand = _copyPresetCommand;
            _copyPresetCommand.Target = obj;
            IsDeviceFolder = _selectedFolder.IsDeviceFolder;
            _addPresetCommand.TargetFolder = obj.Subject.Parent;
            _addFolderCommand.TargetFolder = obj.Subject.Parent;
            _pasteRepositoryCommand.Target = obj.Subject.Parent;
            ExportLibraryCommand.Target = obj.Subject;
            RaisePropertyChanged(nameof(ExportToolTip));
            UserSortLibraryCommand.TargetFolder = obj.Subject.Parent;
            CurrentSortOrder = UserSortLibraryCommand.GetCurrentSortOrder();
        }

        private ICommand _exportCommand, _deleteCommand;
        private ICommand _publishLibraryCommand;
        private ICommand _toggleLockItemCommand;
        private ICommand _duplicateLibraryCommand;
        private readonly DelegateCommand _convertFolderCommand;
        private ICommand _copyCommand;
        private bool _isDisposed;
        private AddModuleConfigItem _selectedConfigItem;
        private ICommand _deleteAllLibrariesCommand;

        public ICommand DeleteAllLibrariesCommand
        {
            get => _deleteAllLibrariesCommand;
            set => SetProperty(ref _deleteAllLibrariesCommand, value);
        }

        /// <summary>
        /// The _isDisposed guard makes repeated Dispose calls no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Unsubscribe with the same method group matches the delegate that was registered
                // for each payload type, so each event drops its own Selected overload.
                _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Selected);
                _eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(Selected);
                _eva.GetEvent<PresetSelectedEvent>().Unsubscribe(Selected);
                _pinnedDeviceMemoryState.SelectionChanged -= PinnedMemory_SelectionChanged;

                // The current selection's PropertyChanged handlers are removed so the selected
                // library and folder no longer hold a reference back to this view model.
                if (_selectedLibrary is not null)
                {
                    _selectedLibrary.PropertyChanged -= SelectedLibrary_PropertyChanged;
                }

                if (_selectedFolder is not null)
                {
                    _selectedFolder.PropertyChanged -= SelectedFolder_PropertyChanged;
                }
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
