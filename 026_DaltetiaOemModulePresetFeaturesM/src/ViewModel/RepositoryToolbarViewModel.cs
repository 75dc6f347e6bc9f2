/*
 * Keeps a repository toolbar in step with whatever library, folder or preset the user last
 * selected. Selection events from the event aggregator reach one of three Selected overloads. Each
 * overload points a shared set of injected command objects at the new target, swaps which delete
 * and copy command the toolbar exposes, and refreshes the path text and sort order. The library
 * and folder handlers call Unsubscribe first, so the handlers from the previous selection are
 * detached before new ones are attached. The selected library's connection raises Ready and
 * NotReady, and those drive IsEnabled. ConvertFolder toggles the selected folder between device
 * and normal after a policy check, and Dispose detaches everything the constructor and the
 * handlers attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.Security;
using SafeInvoker = Daltetia.Host.Infrastructure.SafeInvoker;
using SafeGuiInvoker = Daltetia.Host.Infrastructure.SafeGuiInvoker;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// MEF shares one instance among all importers, so every view bound to this type sees the same
    /// selection state and command targets.
    /// </summary>
    [Export(typeof(RepositoryToolbarViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RepositoryToolbarViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eva;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;
        /// <summary>
        /// Imported under a named contract; each use creates a fresh export and disposes it
        /// straight after, so no renumbering state survives between conversions.
        /// </summary>
        private readonly ExportFactory<ISlotRenumberingProvider> _slotRenumberingProvider;
        private ICommand _exportCommand;
        private ICommand _deleteCommand;
        private ICommand _copyCommand;
        private bool _isDisposed;
        private string _pathText;
        private PresetInfoViewModel _selectedPreset;
        /// <summary>
        /// Set by all three selection handlers and read by ConvertFolder, so a selection must have
        /// arrived before ConvertFolderCommand runs.
        /// </summary>
        private Folder _selectedFolder;
        private LibraryViewModel _selectedLibrary;
        /// <summary>
        /// CanExecute always returns false, so a button bound to this command stays disabled; Reset
        /// uses it as a placeholder.
        /// </summary>
        private readonly ICommand _disabledCommand;
        private readonly ICommand _convertFolderCommand;
        private bool _isDeviceFolder;
        private bool _isVisible;
        private AddModuleConfigItem _selectedConfigItem;
        /// <summary>
        /// Assigned only when a library is selected, and kept when a folder or preset below it is
        /// selected later, so IsEnabled keeps following that library's readiness.
        /// </summary>
        private IDriveModulePresetLibraryConnection _presetLibConnection;
        private bool _isPublishing;
        private ICommand _deleteAllLibrariesCommand;
        private readonly ExportFactory<IToDeviceFolderPolicyProvider> _toDeviceFolderPolicyRules;
        private readonly ExportFactory<IToNormalFolderPolicyProvider> _toNormalFolderPolicy;
        private readonly DialogProvider _dialogProvider;
        private readonly Lazy<DebugSupportedDeviceViewModelFactory> _supportDevicesVmFactory;

        private readonly DeleteFolderCommand _deleteFolderCommand;
        private readonly DeletePresetCommand _deletePresetCommand;
        private readonly DeleteLibraryCommand _deleteLibraryCommand;
        private readonly CreateLibraryCommand _newLibraryCommand;
        private readonly AddNewPresetCommand _addPresetCommand;
        private readonly AddFolderCommand _addFolderCommand;
        private readonly CopyFolderCommand _copyFolderCommand;
        private readonly CopyLibraryCommand _copyLibraryCommand;
        private readonly CopyPresetCommand _copyPresetCommand;
        private readonly PasteRepositoryCommand _pasteRepositoryCommand;

        /// <summary>
        /// Stays Unsorted until a selection asks the sort command for its current order.
        /// </summary>
        private DevicePresetFolderSortTypeEnum _currentSortOrder = DevicePresetFolderSortTypeEnum.Unsorted;


        [ImportingConstructor]
        internal RepositoryToolbarViewModel(
            ExportFactory<AddModuleConfigItemFactory> addModuleConfigItemFactory,
            IEventAggregator eventAggregator,
            PinnedDeviceMemoryState pinnedDeviceMemoryState,
            OemExportPresetLibraryCommand exportLibraryCommand,
            ExportFactory<IToDeviceFolderPolicyProvider> toDeviceFolderPolicyRules,
            ExportFactory<IToNormalFolderPolicyProvider> toNormalFolderPolicy,
            DialogProvider dialogProvider,
            Lazy<DebugSupportedDeviceViewModelFactory> supportDevicesVmFactory,
            DeleteFolderCommand deleteFolderCommand,
            DeletePresetCommand deletePresetCommand,
            DeleteLibraryCommand deleteLibraryCommand,
            CreateLibraryCommand newLibraryCommand,
            AddNewPresetCommand addPresetCommand,
            AddFolderCommand addFolderCommand,
            CopyFolderCommand copyFolderCommand,
            CopyLibraryCommand copyLibraryCommand,
            CopyPresetCommand copyPresetCommand,
            PasteRepositoryCommand pasteRepositoryCommand,
            [Import("clustered.contigous.slot.renumbering")]
            ExportFactory<ISlotRenumberingProvider> slotRenumberingProvider)
        {
            _deleteFolderCommand = deleteFolderCommand;
            _deletePresetCommand = deletePresetCommand;
            _deleteLibraryCommand = deleteLibraryCommand;
            _newLibraryCommand = newLibraryCommand;
            _addPresetCommand = addPresetCommand;
            _addFolderCommand = addFolderCommand;
            _copyFolderCommand = copyFolderCommand;
            _copyLibraryCommand = copyLibraryCommand;
            _copyPresetCommand = copyPresetCommand;
            _pasteRepositoryCommand = pasteRepositoryCommand;
            _supportDevicesVmFactory = supportDevicesVmFactory;
            _dialogProvider = dialogProvider;
            _toDeviceFolderPolicyRules = toDeviceFolderPolicyRules;
            _toNormalFolderPolicy = toNormalFolderPolicy;
            _slotRenumberingProvider = slotRenumberingProvider;
            ExportLibraryCommand = exportLibraryCommand;
            // The factory export is disposed as soon as its items are built; the
            // ObservableCollection constructor copies the returned items, so they outlive the
            // export.
            using (var module = addModuleConfigItemFactory.CreateExport())
            {
                AddModuleItems = new System.Collections.ObjectModel.ObservableCollection<AddModuleConfigItem>(module.Value.Create(8));
            }

            // Null when the factory returned no items.
            SelectedConfigItem = AddModuleItems.FirstOrDefault();

            _disabledCommand = new DelegateCommand(delegate { }, () => false);
            _eva = eventAggregator;
            _pinnedDeviceMemoryState = pinnedDeviceMemoryState;
            _pinnedDeviceMemoryState.SelectionChanged += PinnedMemory_SelectionChanged;
            // Each event type binds to the Selected overload matching its payload type, and
            // ThreadOption.UIThread makes the handlers run on the UI thread, so they can set bound
            // properties directly.
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(Selected, ThreadOption.UIThread);
            _eva.GetEvent<PresetSelectedEvent>().Subscribe(Selected, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(Selected, ThreadOption.UIThread);
            // Only hides the toolbar; the selection fields and command targets keep their last
            // values.
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() => IsVisible = false, ThreadOption.UIThread);
            // No canExecute delegate is given, so this command is always executable, even when no
            // folder is selected.
            _convertFolderCommand = new DelegateCommand(async () => await ConvertFolder());
            // A static event keeps this instance reachable until Dispose removes the handler.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
        }

        /// <summary>
        /// Only a switch to the default user resets the toolbar. Unsubscribe has to run before the
        /// fields are cleared, because it reads them to know what to detach.
        /// </summary>
        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            if (e.ToUser.UserType == AuthorisedUserType.DefaultUser)
            {
                Unsubscribe();
                _selectedLibrary = null;
                _selectedFolder = null;
                _selectedPreset = null;
                IsVisible = false;
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// IsEnabled depends on the pinned model, so a change of pinned memory only requires
        /// listeners to re-read it.
        /// </summary>
        private void PinnedMemory_SelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
        {
            RaisePropertyChanged(nameof(IsEnabled));
        }

        public ICommand DeleteAllLibrariesCommand
        {
            get => _deleteAllLibrariesCommand;
            set => SetProperty(ref _deleteAllLibrariesCommand, value);
        }

        public ICommand NewFolderCommand
        {
            get => _addFolderCommand;
        }

        public ICommand NewPresetCommand
        {
            get => _addPresetCommand;
        }

        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            private set => SetProperty(ref _deleteCommand, value);
        }

        public ICommand ExportCommand
        {
            get => _exportCommand;
            private set => SetProperty(ref _exportCommand, value);
        }

        public ICommand ConvertFolderCommand
        {
            get => _convertFolderCommand;
        }

        public bool IsDeviceFolder
        {
            get => _isDeviceFolder;
            private set => SetProperty(ref _isDeviceFolder, value);
        }

        public ICommand CopyCommand
        {
            get => _copyCommand;
            set => SetProperty(ref _copyCommand, value);
        }

        public ICommand PasteCommand
        {
            get => _pasteRepositoryCommand;
        }

        public ICommand NewLibraryCommand
        {
            get => _newLibraryCommand;
        }

        public OemExportPresetLibraryCommand ExportLibraryCommand { get; }

        [Import] private OemSortLibraryCommand OemSortLibraryCommand { get; set; }

        public DevicePresetFolderSortTypeEnum CurrentSortOrder
        {
            get => _currentSortOrder;
            set => SetProperty(ref _currentSortOrder, value);
        }

        /// <summary>
        /// Each read returns a new DelegateCommand. After sorting, it reads back the order so
        /// CurrentSortOrder shows the state the sort command now holds.
        /// </summary>
        public ICommand SortCommand
        {
            get => new DelegateCommand(() =>
            {
                OemSortLibraryCommand.Execute(null);
                CurrentSortOrder = OemSortLibraryCommand.GetCurrentSortOrder();
            });
        }

        public string PathText
        {
            get => _pathText;
            private set => SetProperty(ref _pathText, value);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. With no pinned model the toolbar is always enabled.
        /// Otherwise it needs not publishing and a ready connection, so a pinned model with no
        /// library selected (connection null) gives false.
        /// </summary>
        public bool IsEnabled => _pinnedDeviceMemoryState.Model == null || !_isPublishing && _presetLibConnection?.IsReady == true;

        public System.Collections.ObjectModel.ObservableCollection<AddModuleConfigItem> AddModuleItems { get; }

        /// <summary>
        /// Null until a library has been selected.
        /// </summary>
        public IDriveModulePresetLibraryConnection SelectedLibraryProvider => _selectedLibrary?.Subject.Root.Provider;

        public AddModuleConfigItem SelectedConfigItem
        {
            get => _selectedConfigItem;
            set => SetProperty(ref _selectedConfigItem, value);
        }

        /// <summary>
        /// Concatenating null yields an empty string, so with no target the tooltip reads "Export
        /// to file".
        /// </summary>
        public string ExportToolTip => "Export " + ExportLibraryCommand?.Target?.Name + " to file";

        public System.Collections.ObjectModel.ObservableCollection<DebugSupportedDeviceViewModel> SupportedDevices { get; private set; }

        /// <summary>
        /// The selection handlers assign DeleteCommand again, so the disabled placeholder lasts
        /// only until the next selection.
        /// </summary>
        public void Reset()
        {
            DeleteCommand = _disabledCommand;
            ExportCommand = _disabledCommand;
        }

        /// <summary>
        /// A device folder shows an empty path; any other folder shows its own name.
        /// </summary>
        private static string PathTextForFolder(Folder folder)
        {
            return folder.IsDeviceFolder ? string.Empty : folder.Name;
        }

        /// <summary>
        /// Only a rename refreshes the path; other property changes are ignored.
        /// </summary>
        private void SelectedFolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                PathText = PathTextForFolder(_selectedFolder);
            }
        }

        private void SelectedLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                PathText = _selectedLibrary.Name;
            }
        }

        /// <summary>
        /// Detaches handlers but leaves the fields set; callers overwrite the fields afterwards.
        /// </summary>
        private void Unsubscribe()
        {
            if (_selectedLibrary != null)
                _selectedLibrary.PropertyChanged -= SelectedLibrary_PropertyChanged;

            if (_selectedFolder != null)
                _selectedFolder.PropertyChanged -= SelectedFolder_PropertyChanged;

            if (_presetLibConnection != null)
            {
                _presetLibConnection.Ready -= LibraryReady;
                _presetLibConnection.NotReady -= LibraryNotReady;
            }
        }

        /// <summary>
        /// The library's root folder becomes the selected folder, but only the library's
        /// PropertyChanged is subscribed, so the path follows the library name.
        /// </summary>
        private void Selected(LibraryViewModel obj)
        {
            Unsubscribe();

            _selectedLibrary = obj;
            _selectedPreset = null;
            _selectedFolder = obj.Subject.Root;
            _selectedLibrary.PropertyChanged += SelectedLibrary_PropertyChanged;
            PathText = obj.Name;

            // Precondition: PresetProvider must implement IDriveModulePresetLibraryConnection,
            // because the next line subscribes to the result of this cast without a null check.
            _presetLibConnection = _selectedLibrary.PresetProvider as IDriveModulePresetLibraryConnection;
            _presetLibConnection.Ready += LibraryReady;
            _presetLibConnection.NotReady += LibraryNotReady;
            RaisePropertyChanged(nameof(IsEnabled));

            // Library selection exposes the library delete and copy commands; folder-level
            // commands target the root and the preset command targets the library subject.
            _deleteLibraryCommand.Target = obj;
            DeleteCommand = _deleteLibraryCommand;
            _addPresetCommand.TargetFolder = obj.Subject;
            _addFolderCommand.TargetFolder = obj.Subject.Root;
            CopyCommand = _copyLibraryCommand;
            _copyLibraryCommand.Target = obj;
            _pasteRepositoryCommand.Target = obj.Subject.Root;
            // Sort order is read back after the target changes, so CurrentSortOrder reflects the
            // newly selected library.
            OemSortLibraryCommand.TargetFolder = obj.Subject.Root;
            CurrentSortOrder = OemSortLibraryCommand.GetCurrentSortOrder();
            IsVisible = true;
            IsDeviceFolder = _selectedFolder.IsDeviceFolder;
            ExportLibraryCommand.Target = obj.Subject;
            RaisePropertyChanged(nameof(ExportToolTip));
            RaisePropertyChanged(nameof(SelectedLibraryProvider));

            // The supported-device list is filled only under a debugger or in a debug-mode session
            // configuration.
            if (Debugger.IsAttached || Session.CurrentSessionConfiguration.IsDebugMode)
            {
                var brands = _supportDevicesVmFactory.Value.Create(_selectedLibrary.PresetProvider.OemId);
                if (SupportedDevices == null)
                {
                    // The first fill builds the collection on the GUI thread and registers the
                    // collection itself as its WPF synchronization lock. Because the property has
                    // no change notification of its own, the PropertyChanged raise that follows is
                    // what tells bindings about it.
                    SafeGuiInvoker.TryInvoke(() =>
                    {
                        SupportedDevices = new System.Collections.ObjectModel.ObservableCollection<DebugSupportedDeviceViewModel>(brands);
                        BindingOperations.EnableCollectionSynchronization(SupportedDevices, SupportedDevices);
                    }, true);
                    RaisePropertyChanged(nameof(SupportedDevices));
                }
                else
                {
                    // Locks on the same object registered with EnableCollectionSynchronization, so
                    // WPF reads and this refill do not overlap.
                    lock (SupportedDevices)
                    {
                        SupportedDevices.Clear();
                        SupportedDevices.AddRange(brands);
                    }
                }
            }
        }

        /// <summary>
        /// Readiness changed, so IsEnabled must be re-read.
        /// </summary>
        private void LibraryNotReady(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Same as LibraryNotReady: only IsEnabled depends on readiness.
        /// </summary>
        private void LibraryReady(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// A folder keeps its library's connection. Unsubscribe detaches it along with everything
        /// else, and the lines below attach it again.
        /// </summary>
        private void Selected(Folder obj)
        {
            Unsubscribe();
            if (_presetLibConnection != null)
            {
                _presetLibConnection.Ready += LibraryReady;
                _presetLibConnection.NotReady += LibraryNotReady;
            }

            _selectedFolder = obj;
            _selectedPreset = null;
            _selectedFolder.PropertyChanged += SelectedFolder_PropertyChanged;
            PathText = PathTextForFolder(obj);
            IsDeviceFolder = _selectedFolder.IsDeviceFolder;

            _addFolderCommand.TargetFolder = obj;
            _deleteFolderCommand.Target = obj;
            _addPresetCommand.TargetFolder = obj;
            _pasteRepositoryCommand.Target = obj;
            OemSortLibraryCommand.TargetFolder = obj;
            CurrentSortOrder = OemSortLibraryCommand.GetCurrentSortOrder();

            DeleteCommand = _deleteFolderCommand;
            CopyCommand = _copyFolderCommand;
            _copyFolderCommand.TargetFolder = obj;
            // The export target varies by selection: the library subject, this folder, or the
            // preset subject.
            ExportLibraryCommand.Target = obj;
            RaisePropertyChanged(nameof(ExportToolTip));
        }

        /// <summary>
        /// Parse and renumbering both receive 50 from this method. When the folder passes the
        /// policy check, the conversion flips IsDeviceFolder and republishes FolderSelectedEvent;
        /// when it fails, the violations are shown in a dialog and the folder is unchanged.
        /// </summary>
        private async Task ConvertFolder()
        {
            if (_selectedFolder.IsDeviceFolder)
            {
                using (var policy = _toNormalFolderPolicy.CreateExport())
                {
                    var result = policy.Value.Parse(_selectedFolder, 50);
                    if (result.IsNoViolations)
                    {
                        // In a device folder to normal conversion, preset entries whose name is
                        // null, empty or whitespace are removed before the flag is cleared.
                        var presetsToRemove = _selectedFolder.SubItems
                                                             .OfType<DriveModulePresetInfo>()
                                                             .Where(d => string.IsNullOrWhiteSpace(d.Name))
                                                             .ToList();

                        _selectedFolder.RemoveAll(presetsToRemove);
                        _selectedFolder.IsDeviceFolder = false;
                        IsDeviceFolder = false;
                        // Publishing also calls this instance's Selected(Folder), which refreshes
                        // the path text and the command targets for the converted folder.
                        _eva.GetEvent<FolderSelectedEvent>().Publish(_selectedFolder);
                    }
                    else
                    {
                        // Each violation goes on its own line of the message, joined with CRLF.
                        await _dialogProvider.ShowMessageAsync(Resources.CannotConvertFolderDialogTitle, string.Join("\r\n", result.PolicyViolations));
                    }
                }
            }
            else
            {
                using (var policy = _toDeviceFolderPolicyRules.CreateExport())
                {
                    var result = policy.Value.Parse(_selectedFolder, 50);
                    if (result.IsNoViolations)
                    {
                        // Slots are renumbered before the folder is flagged as a device folder.
                        using (var scope = _slotRenumberingProvider.CreateExport())
                        {
                            scope.Value.Execute(_selectedFolder, 50);
                        }

                        _selectedFolder.IsDeviceFolder = true;
                        // In this branch the property update and the event publish run through
                        // SafeInvoker.TryInvoke, unlike the other branch, which sets them
                        // directly.
                        SafeInvoker.TryInvoke(() =>
                        {
                            IsDeviceFolder = true;
                            _eva.GetEvent<FolderSelectedEvent>().Publish(_selectedFolder);
                        }, true);
                    }
                    else
                    {
                        await _dialogProvider.ShowMessageAsync(Resources.CannotConvertFolderDialogTitle, string.Join("\r\n", result.PolicyViolations));
                    }
                }
            }
        }

        /// <summary>
        /// Reselecting the same preset returns at once. This handler does not call Unsubscribe, so
        /// handlers attached by an earlier library or folder selection stay attached.
        /// </summary>
        private void Selected(PresetInfoViewModel obj)
        {
            if (_selectedPreset == obj)
                return;

            _selectedPreset = obj;
            _selectedFolder = obj.Subject.Parent;
            CopyCommand = _copyPresetCommand;
            _copyPresetCommand.Target = obj;
            // The parent's name is used directly rather than PathTextForFolder, so a device
            // folder's name is shown here too.
            PathText = _selectedFolder.Name;
            _deletePresetCommand.Target = obj;
            DeleteCommand = _deletePresetCommand;
            _addFolderCommand.TargetFolder = _selectedFolder;
            IsDeviceFolder = _selectedFolder.IsDeviceFolder;
            _addPresetCommand.TargetFolder = _selectedFolder;
            _pasteRepositoryCommand.Target = obj.Subject.Parent;
            ExportLibraryCommand.Target = obj.Subject;
            RaisePropertyChanged(nameof(ExportToolTip));
            OemSortLibraryCommand.TargetFolder = obj.Subject.Parent;
            CurrentSortOrder = OemSortLibraryCommand.GetCurrentSortOrder();
        }

        /// <summary>
        /// _isDisposed makes repeated calls do nothing; managed cleanup runs only when disposing is
        /// true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // The injected export command is disposed together with this toolbar.
                    ExportLibraryCommand.Dispose();
                    // The method group resolves to the overload matching each event's payload
                    // type, the same way it did at subscription.
                    _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Selected);
                    _eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(Selected);
                    _eva.GetEvent<PresetSelectedEvent>().Unsubscribe(Selected);
                    _pinnedDeviceMemoryState.SelectionChanged -= PinnedMemory_SelectionChanged;

                    // Removing a delegate that is not attached has no effect, so detaching again
                    // below what Unsubscribe already removed changes nothing.
                    Unsubscribe();
                    if (_selectedFolder != null)
                        _selectedFolder.PropertyChanged -= SelectedFolder_PropertyChanged;

                    CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;

                    // Among the command objects, only the copy-folder command and the export
                    // command are released here.
                    _copyFolderCommand.DisposeOf();
                    if (_selectedLibrary != null)
                        _selectedLibrary.PropertyChanged -= SelectedLibrary_PropertyChanged;
                    if (_presetLibConnection != null)
                    {
                        _presetLibConnection.Ready -= LibraryReady;
                        _presetLibConnection.NotReady -= LibraryNotReady;
                    }
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
