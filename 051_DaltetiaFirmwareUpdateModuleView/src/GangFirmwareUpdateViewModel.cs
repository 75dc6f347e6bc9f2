/*
 * Keeps a local store of firmware files and uploads a chosen firmware version to several
 * network-connected devices at once. A published device list is turned into row models for TCP/IP
 * devices, which a search box filters, and device events remove rows or mark them offline. Picked
 * .dfw files, folders and ZIP archives are read, checked against the first device's model number
 * and copied into the store. The store is indexed by "architecture - version". An upload sends the
 * selected version's file to each checked device whose model matches, runs them concurrently and
 * drops each row once it succeeds.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Firmware.Update;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using CountlyAnalytics;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Daltetia.Firmware.Update.Module.ViewModel
{
    /// <summary>
    /// Shared creation policy makes the container hand out one instance, so the device list, the
    /// store index and the selection are common to every view that imports it.
    /// </summary>
    [Export(typeof(GangFirmwareUpdateViewModel)),
     PartCreationPolicy(CreationPolicy.Shared)]
    public class GangFirmwareUpdateViewModel : BindableBase
    {
        private const string NoFirmwareFoundText = "File storage empty";
        /// <summary>
        /// Keyed by "DeviceArchitecture - MainFirmwareVersion", the same text used as the storage
        /// subfolder name, so one key can hold files for several device models.
        /// </summary>
        private Dictionary<string, List<FirmwareFile>> _firmwareDictionary;
        private string _selectedFile;
        private ExportFactory<IFirmwareFileReader> _firmwareFileReader;
        private ExportFactory<IFirmwareFileUploader> _firmwareFileUploader;
        private ExportFactory<Ip4AddressLenientFormatterProvider> _ipFormatter;
        private readonly ExportFactory<IBootLoaderVersionValidator> _bootLoaderVersionValidator;
        private IEventAggregator _eventAggregator;
        private readonly ObservableCollection<FirmwareUpdateDeviceViewModel> _devices = new ObservableCollection<FirmwareUpdateDeviceViewModel>();
        private readonly List<FirmwareUpdateDeviceViewModel> _selectedDevices = new List<FirmwareUpdateDeviceViewModel>();
        private readonly ObservableCollection<FirmwareUpdateDeviceViewModel> _filteredDevices = new ObservableCollection<FirmwareUpdateDeviceViewModel>();
        private string _folderPath;
        private FirmwareFile _firmwareFile;
        private ExportFactory<IFirmwareFileValidation> _firmwareFileValidation;
        private bool? _selectAllCheckboxState = false;
        private bool _isSelectAllOperation = false;
        /// <summary>
        /// Taken from the first device of the last published selection; every file loaded later is
        /// validated against this model number.
        /// </summary>
        private ushort _deviceModelNumber;
        private bool _validBootLoaderVersion;
        private string _errorMessage;
        private bool _isErrorMessage;
        private bool _newFirmwareChosen;
        private string _newFirmwareVersionText;
        private string _firmwareFileFileName;
        private string _fileCreatedDate;
        /// <summary>
        /// The last published device list, kept so SetupView can publish it again.
        /// </summary>
        private List<IDevice> _selectedDeviceModels = new List<IDevice>();

        private readonly ObservableCollection<string> _firmwareVersions = new ObservableCollection<string>();

        private string _searchEntry;

        [ImportingConstructor]
        public GangFirmwareUpdateViewModel(ExportFactory<IFirmwareFileReader> firmwareFileReader,
                                            ExportFactory<IFirmwareFileUploader> firmwareFileUploader,
                                            ExportFactory<IFirmwareFileValidation> firmwareFileValidation,
                                            ExportFactory<Ip4AddressLenientFormatterProvider> ipFormatter,
                                            ExportFactory<IBootLoaderVersionValidator> bootLoaderVersionValidator,
                                            IEventAggregator eventAggregator)
        {
            LoadFileCommand = new DelegateCommand<string>(LoadFile);
            LoadFolderCommand = new DelegateCommand<string>(LoadFolder);
            // The command discards the task, so this continuation is where a failed upload
            // surfaces; it runs only on fault and marshals to the UI thread, preferring the inner
            // exception's message because a faulted task wraps errors in an AggregateException.
            UpdateFirmwareCommand = new DelegateCommand(() => UpdateFirmware().ContinueWith(t =>
                                                                {
                                                                    if (t.IsFaulted && t.Exception != null)
                                                                        Application.Current.Dispatcher
                                                                            .InvokeAsync(() => ErrorMessage = t.Exception.InnerException?.Message ??
                                                                                                              t.Exception.Message);
                                                                }, TaskContinuationOptions.OnlyOnFaulted));
            ClearFilesCommand = new DelegateCommand(ClearFirmwareFiles);
            ClearSearch = new DelegateCommand(() => SearchEntry = string.Empty);
            SetupViewCommand = new DelegateCommand(SetupView);

            // The ExportFactory fields create a short-lived export for each use, and every use
            // disposes it in a using block.
            _firmwareFileReader = firmwareFileReader;
            _firmwareFileUploader = firmwareFileUploader;
            _firmwareFileValidation = firmwareFileValidation;
            _ipFormatter = ipFormatter;
            _bootLoaderVersionValidator = bootLoaderVersionValidator;
            _firmwareDictionary = new Dictionary<string, List<FirmwareFile>>();
            _eventAggregator = eventAggregator;

            _eventAggregator.GetEvent<MultipleDevicesSelectedEvent>()
                .Subscribe(d => DevicesSelectedEvent(d));

            //Select All Event
            SelectPendingFirmwareUpdateItemCommand = new DelegateCommand(OnSelectAllChecked);
            DeSelectPendingFirmwareUpdateItemCommand = new DelegateCommand(OnSelectAllUnchecked);
            IndeterminateSelectPendingFirmwareUpdateItemCommand = new DelegateCommand(OnSelectAllIndeterminate);
            // Runs last so the factories are already assigned; it scans the storage folder and
            // fills the index before the view binds.
            InitializeFolderAndLoadFiles();
        }

        /// <summary>
        /// Publishing the stored list again also reaches this instance's own subscription, so
        /// DevicesSelectedEvent rebuilds the rows and filter from current device state.
        /// </summary>
        private void SetupView()
        {
            _eventAggregator.GetEvent<MultipleDevicesSelectedEvent>()
                .Publish(_selectedDeviceModels);
        }

        /// <summary>
        /// Each read returns a new read-only wrapper over the same underlying collection, so
        /// bindings still see later changes.
        /// </summary>
        public ReadOnlyObservableCollection<FirmwareUpdateDeviceViewModel> FilteredDevices =>
            new ReadOnlyObservableCollection<FirmwareUpdateDeviceViewModel>(_filteredDevices);

        public Dictionary<string, List<FirmwareFile>> FirmwareDictionary => _firmwareDictionary;

        /// <summary>
        /// Falls back to a single placeholder item so a bound list never shows as blank when the
        /// store is empty.
        /// </summary>
        public IEnumerable<string> FirmwareItems =>
            FirmwareDictionary.Keys.Any()
                ? FirmwareDictionary.Keys
                : new List<string> { NoFirmwareFoundText };


        public string SelectedFile
        {
            get => this._selectedFile;
            set => SetProperty(ref _selectedFile, value);
        }

        public bool? SelectAllCheckboxState
        {
            get => _selectAllCheckboxState;
            set => SetProperty(ref _selectAllCheckboxState, value);
        }

        public bool ValidBootLoaderVersion
        {
            get => this._validBootLoaderVersion;
            set => SetProperty(ref _validBootLoaderVersion, value);
        }

        public string ErrorMessage
        {
            get => this._errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool IsErrorMessage
        {
            get => this._isErrorMessage;
            set => SetProperty(ref _isErrorMessage, value);
        }

        public bool NewFirmwareChosen
        {
            get => this._newFirmwareChosen;
            set => SetProperty(ref _newFirmwareChosen, value);
        }

        public string NewFirmwareVersionText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._newFirmwareVersionText))
                    return string.Empty;

                return string.Format("v{0:#.###}", Convert.ToDouble(this._newFirmwareVersionText) / 1000.0);
            }
            set => SetProperty(ref _newFirmwareVersionText, value);
        }

        public string FileName
        {
            get => this._firmwareFileFileName;
            set => SetProperty(ref _firmwareFileFileName, value);
        }

        public string FileCreatedDate
        {
            get => this._fileCreatedDate;
            set => SetProperty(ref _fileCreatedDate, value);
        }

        public bool HasFirmwareFiles => FirmwareDictionary.Keys.Any();

        public string FirmwarePlaceholderText => HasFirmwareFiles
            ? ""
            : "No firmware files found";

        public string FirmwareToolTipText => HasFirmwareFiles
            ? "Select desired firmware version"
            : NoFirmwareFoundText;

        public ReadOnlyObservableCollection<string> FirmwareVersions =>
            new ReadOnlyObservableCollection<string>(_firmwareVersions);

        public string SearchEntry
        {
            get => this._searchEntry;
            // Only a real change raises the notification and re-runs the filter, so assigning the
            // same text again costs nothing.
            set
            {
                if (_searchEntry != value)
                {
                    _searchEntry = value;
                    RaisePropertyChanged(nameof(SearchEntry));
                    FilterDevices();
                }
            }
        }

        public ICommand LoadFileCommand { get; }
        public ICommand LoadFolderCommand { get; }
        public ICommand ClearFilesCommand { get; }
        public ICommand ClearSearch { get; }
        public ICommand UpdateFirmwareCommand { get; }
        public ICommand SelectPendingFirmwareUpdateItemCommand { get; }
        public ICommand DeSelectPendingFirmwareUpdateItemCommand { get; }
        public ICommand IndeterminateSelectPendingFirmwareUpdateItemCommand { get; }
        public ICommand SetupViewCommand { get; }

        /// <summary>
        /// Rebuilds the device rows from a newly published list. Handlers are removed before they
        /// are added so a device published twice ends with one subscription per event. The first
        /// device decides the model number for file validation and the bootloader check, and an
        /// InvalidCastException from the validator counts as an invalid bootloader.
        /// </summary>
        private void DevicesSelectedEvent(List<IDevice> devices)
        {
            _selectedDeviceModels = devices.ToList();
            foreach (var device in devices)
            {
                device.DeviceDisconnected -= OnDeviceDisconnected;
                device.Unavailable -= OnDeviceUnavailable;
                device.Terminated -= OnDeviceTerminated;
            }
            _devices.Clear();
            var firstDevice = devices.FirstOrDefault();

            if (firstDevice != null)
            {
                // Convert.ToUInt16 throws if ModelNo is outside 0 to 65535.
                _deviceModelNumber = Convert.ToUInt16(firstDevice.DeviceInfo.ModelNo);
                using var validatorExport = _bootLoaderVersionValidator.CreateExport();
                try
                {
                    ValidBootLoaderVersion = validatorExport.Value.IsValid(firstDevice);
                }
                catch (InvalidCastException)
                {
                    ValidBootLoaderVersion = false;
                }
            }

            using var formatterExport = _ipFormatter.CreateExport();

            // Devices still get their event handlers even when they are skipped below for having
            // no address.
            foreach (var device in devices)
            {
                device.DeviceDisconnected += OnDeviceDisconnected;
                device.Unavailable += OnDeviceUnavailable;
                device.Terminated += OnDeviceTerminated;

                var ip = ParseIp(formatterExport.Value, device);

                // Devices without a usable IPv4 address get no row, because uploads address
                // devices by their IP text.
                if (string.IsNullOrWhiteSpace(ip))
                    continue;

                var info = device.DeviceInfo;

                var viewModel = new FirmwareUpdateDeviceViewModel(
                    info.DeviceName,
                    info.OemModelName?.ToString() ?? "Unknown",
                    info.ModelNo,
                    ip,
                    info.FirmwareVersion,
                    !device.IsUnavailable,
                    info.DeviceHandle
                );

                _devices.Add(viewModel);
            }
            // Re-applies the current search so the visible list matches the rebuilt rows.
            FilterDevices();
        }

        /// <summary>
        /// Returns empty for any non-TCP/IP connection. When the device has a layout, a CurrentIp
        /// entity in it is preferred over the connection address and formatted by the lenient
        /// formatter; any exception while reading the layout is logged and also yields empty.
        /// </summary>
        private static string ParseIp(Ip4AddressLenientFormatterProvider formatterExport, IDevice device)
        {
            if (device.Connection is not ITcpipConnection tcpipConnection)
                return string.Empty;

            if (device.Layout != null)
            {
                try
                {
                    var currentIp = device.Layout.UncategorizedEntities.OfType<CurrentIp>().FirstOrDefault();
                    return currentIp != null
                        ? formatterExport.Format(currentIp.Value)
                        : tcpipConnection.Address?.ToString() ?? string.Empty;
                }
                catch (Exception exception)
                {
                    CrashLogger.LogException(exception);
                    return string.Empty;
                }
            }

            return tcpipConnection.Address?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// A disconnect removes the row outright and refreshes the filter. The lookup uses the
        /// handle from the event arguments rather than the sender.
        /// </summary>
        private void OnDeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            var device = _devices.FirstOrDefault(d => d.HasGarsanixHandle(e.DeviceHandle));
            if (device != null)
            {
                _devices.Remove(device);
                FilterDevices();
            }
        }

        /// <summary>
        /// Unavailable only greys the row out by clearing IsOnline; the row stays so it can still
        /// be seen.
        /// </summary>
        private void OnDeviceUnavailable(object? sender, EventArgs e)
        {
            if (sender is IDevice device)
            {
                var vm = _devices.FirstOrDefault(d => d.HasGarsanixHandle(device.DeviceInfo.DeviceHandle));
                if (vm != null)
                    vm.IsOnline = false;
            }
        }

        /// <summary>
        /// Termination removes the row like a disconnect, but finds it through the sending device's
        /// handle.
        /// </summary>
        private void OnDeviceTerminated(object? sender, EventArgs e)
        {
            if (sender is IDevice device)
            {
                var vm = _devices.FirstOrDefault(d => d.HasGarsanixHandle(device.DeviceInfo.DeviceHandle));

                if (vm != null)
                {
                    _devices.Remove(vm);
                    FilterDevices();
                }
            }
        }

        /// <summary>
        /// Rebuilds the version list in sorted key order. The current selection is kept when it is
        /// still a key; otherwise the first dictionary key is chosen, which follows insertion
        /// order, not sorted order. With an empty store the placeholder becomes both the only item
        /// and the selection. The computed properties are then raised because they have no backing
        /// fields.
        /// </summary>
        private void RefreshFirmwareVersions()
        {
            _firmwareVersions.Clear();

            if (_firmwareDictionary.Any())
            {
                foreach (var key in _firmwareDictionary.Keys.OrderBy(k => k))
                {
                    _firmwareVersions.Add(key);
                }

                if (string.IsNullOrEmpty(SelectedFile) || SelectedFile == NoFirmwareFoundText || !_firmwareDictionary.ContainsKey(SelectedFile))
                {
                    UpdateSelectedFileFromDictionary();
                }
            }
            else
            {
                _firmwareVersions.Add(NoFirmwareFoundText);
                SelectedFile = NoFirmwareFoundText;
            }

            RaisePropertyChanged(nameof(FirmwareItems));
            RaisePropertyChanged(nameof(HasFirmwareFiles));
            RaisePropertyChanged(nameof(FirmwareToolTipText));
            RaisePropertyChanged(nameof(FirmwarePlaceholderText));
        }

        /// <summary>
        /// Empties the index first, so the UI shows an empty store even if disk cleanup fails. It
        /// then deletes every .dfw under the storage folder and removes top-level subfolders that
        /// hold no files at all. Per-item failures are written to the console, and any other
        /// failure is swallowed.
        /// </summary>
        private void ClearFirmwareFiles()
        {
            try
            {
                _firmwareDictionary.Clear();

                if (Directory.Exists(_folderPath))
                {
                    // Subfolders are listed before the deletions, and each is re-checked for
                    // existence and emptiness afterwards.
                    var subfolders = Directory.GetDirectories(_folderPath);
                    var files = Directory.GetFiles(_folderPath, "*.dfw", SearchOption.AllDirectories);

                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Failed to delete file {file}: {ex.Message}");
                        }
                    }

                    foreach (var folder in subfolders)
                    {
                        try
                        {
                            if (Directory.Exists(folder))
                            {
                                var subFiles = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                                // A subfolder that still holds any file, of any extension, is
                                // kept.
                                if (subFiles.Length == 0)
                                {
                                    Directory.Delete(folder, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Failed to delete directory {folder}: {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            RefreshFirmwareVersions();
        }

        /// <summary>
        /// Rebuilds the visible list. A null or whitespace search shows every row. Text fields are
        /// matched case-insensitively as substrings, while model number and firmware version are
        /// matched on their plain ToString text, so searching "192.168" finds a device at
        /// 192.168.1.20.
        /// </summary>
        private void FilterDevices()
        {
            _filteredDevices.Clear();

            if (string.IsNullOrWhiteSpace(SearchEntry))
            {
                _filteredDevices.AddRange(_devices);
                return;
            }

            var searchTerm = SearchEntry.ToLowerInvariant();
            var filtered = _devices.Where(vm =>
                vm is FirmwareUpdateDeviceViewModel device &&
                (
                    device.DeviceName?.ToLowerInvariant().Contains(searchTerm) == true ||
                    device.ModelName?.ToLowerInvariant().Contains(searchTerm) == true ||
                    device.DeviceIpAddressString?.ToLowerInvariant().Contains(searchTerm) == true ||
                    device.ModelNumber.ToString().Contains(searchTerm) ||
                    device.FirmwareVersion.ToString().Contains(searchTerm)
                )
            );

            _filteredDevices.AddRange(filtered);
        }

        /// <summary>
        /// Checks every currently visible row, so rows hidden by the search keep their state. The
        /// flag is true only while this bulk change runs.
        /// </summary>
        private void OnSelectAllChecked()
        {
            _isSelectAllOperation = true;

            foreach (var vm in _filteredDevices.OfType<FirmwareUpdateDeviceViewModel>())
            {
                vm.IsChecked = true;
            }

            SelectAllCheckboxState = true;
            _isSelectAllOperation = false;
        }

        private void OnSelectAllUnchecked()
        {
            _isSelectAllOperation = true;
            foreach (var vm in _filteredDevices.OfType<FirmwareUpdateDeviceViewModel>())
            {
                vm.IsChecked = false;
            }

            SelectAllCheckboxState = false;
            _isSelectAllOperation = false;
        }

        /// <summary>
        /// When none or all rows are in _selectedDevices the box falls back to unchecked. Otherwise
        /// each visible row's check is reset to whether it is in that list, and the box shows the
        /// mixed null state.
        /// </summary>
        private void OnSelectAllIndeterminate()
        {
            if (_selectedDevices.Count == 0 ||
                _selectedDevices.Count == _devices.Count)
            {
                SelectAllCheckboxState = false;
            }
            else
            {
                _isSelectAllOperation = true;

                foreach (var vm in _filteredDevices.OfType<FirmwareUpdateDeviceViewModel>())
                {
                    vm.IsChecked = _selectedDevices.Contains(vm);
                }

                SelectAllCheckboxState = null;
                _isSelectAllOperation = false;
            }
        }

        /// <summary>
        /// Storage lives under the user's Personal folder; CreateDirectory does nothing when the
        /// folder already exists.
        /// </summary>
        private void InitializeFolderAndLoadFiles()
        {
            _folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FirmwareFileStorage");
            Directory.CreateDirectory(_folderPath);
            // At startup files in the storage folder and its subfolders are read.
            // Files that fail to read are skipped without any message.
            var storedFiles = Directory.GetFiles(_folderPath, "*", SearchOption.AllDirectories);

            using var firmwareFileReaderExport = _firmwareFileReader.CreateExport();
            foreach (var filePath in storedFiles)
            {
                var firmwareFile = firmwareFileReaderExport.Value.ReadFile(filePath);
                if (firmwareFile.IsSuccess)
                {
                    AddFirmwareIfMissing(firmwareFile);
                }
            }

            // Selects the first key, or null when nothing was read.
            UpdateSelectedFileFromDictionary();
        }

        /// <summary>
        /// Async void command handler: any exception is shown in the error text instead of escaping
        /// to the dispatcher. A non-empty argument skips the dialog, and a cancelled dialog ends
        /// quietly.
        /// </summary>
        private async void LoadFile(string fileName)
        {
            try
            {
                var selectedFiles = GetSelectedFiles(fileName);
                if (selectedFiles is not { Count: > 0 })
                    return;

                await ProcessSelectionsAsync(selectedFiles);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                IsErrorMessage = true;
            }
        }

        private List<string>? GetSelectedFiles(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
                return new List<string> { fileName };

            using var dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "Firmware files (*.dfw, *.zip)|*.dfw;*.zip"
            };

            // Returns null on cancel, which the caller treats like an empty selection.
            return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames.ToList() : null;
        }

        private void UpdateSelectedFileFromDictionary()
        {
            SelectedFile = FirmwareDictionary.Keys.FirstOrDefault();
            RaisePropertyChanged(nameof(FirmwareDictionary));
        }

        /// <summary>
        /// Splits the selections into firmware files to import: folders give every .dfw inside,
        /// recursively; ZIPs are extracted to temporary folders; a plain .dfw is taken as is; other
        /// extensions are skipped. Paths that are neither a folder nor a file are ignored without a
        /// message. Each candidate is then read, validated and copied, and one summary of skipped
        /// files becomes the error text.
        /// </summary>
        private async Task ProcessSelectionsAsync(IEnumerable<string> selections)
        {
            var skippedFiles = new List<string>();
            var firmwareFilesToCopy = new List<string>();

            foreach (var selection in selections)
            {
                try
                {
                    if (Directory.Exists(selection))
                    {
                        firmwareFilesToCopy.AddRange(
                            Directory.GetFiles(selection, "*.dfw", SearchOption.AllDirectories));
                    }
                    else if (File.Exists(selection))
                    {
                        var extension = Path.GetExtension(selection).ToLowerInvariant();
                        if (extension == ".zip")
                        {
                            firmwareFilesToCopy.AddRange(await ExtractFirmwareFromZipAsync(selection));
                        }
                        else if (extension == ".dfw")
                        {
                            firmwareFilesToCopy.Add(selection);
                        }
                        else
                        {
                            skippedFiles.Add(selection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A later summary overwrites this message, and clears it when nothing was
                    // skipped.
                    ErrorMessage = $"Error processing {selection}: {ex.Message}";
                    IsErrorMessage = true;
                }
            }

            // One reader and one validator are shared by every file in this batch and disposed
            // when the method ends.
            using var readerExport = _firmwareFileReader.CreateExport();
            using var validationExport = _firmwareFileValidation.CreateExport();

            var firmwareReader = readerExport.Value;

            foreach (var file in firmwareFilesToCopy)
            {
                try
                {
                    if (!ProcessFirmwareFile(firmwareReader, validationExport.Value, file))
                    {
                        skippedFiles.Add(file);
                    }
                }
                catch (Exception ex)
                {
                    skippedFiles.Add($"{file} (Exception: {ex.Message})");
                }
            }

            // After an import the selection always moves to the first key, even if something else
            // was selected before.
            SelectedFile = FirmwareDictionary.Keys.FirstOrDefault();
            RaisePropertyChanged(nameof(FirmwareDictionary));

            if (skippedFiles.Any())
            {
                ErrorMessage = $"Skipped {skippedFiles.Count} files:\n{string.Join("\n", skippedFiles)}";
                IsErrorMessage = true;
            }
            else
            {
                IsErrorMessage = false;
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Returns false when the file cannot be read, fails validation for the current model
        /// number, or any copy step throws. On success the file is copied into "architecture -
        /// version" under storage, overwriting a same-named file, and FileLocation is pointed at
        /// that copy so uploads read from storage, not from the picked path.
        /// </summary>
        private bool ProcessFirmwareFile(IFirmwareFileReader firmwareFileReader, IFirmwareFileValidation firmwareFileValidation, String filePath)
        {
            try
            {
                var firmwareFile = firmwareFileReader.ReadFile(filePath);

                if (!firmwareFile.IsSuccess || !firmwareFileValidation.IsValid(firmwareFile, _deviceModelNumber))
                {
                    return false;
                }

                var subFolderName = $"{firmwareFile.DeviceArchitecture} - {firmwareFile.MainFirmwareVersion}";
                var destinationFolder = Path.Combine(_folderPath, subFolderName);

                Directory.CreateDirectory(destinationFolder);

                var destinationFilePath = Path.Combine(destinationFolder, Path.GetFileName(filePath));
                File.Copy(filePath, destinationFilePath, true);
                firmwareFile.FileLocation = destinationFilePath;
                AddFirmwareIfMissing(firmwareFile);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts to a fresh GUID-named temp folder so repeated or parallel extractions never
        /// clash, and does the extraction on a pool thread. A failure sets the error text and
        /// returns an empty list, so the ZIP adds no candidates.
        /// </summary>
        private async Task<List<string>> ExtractFirmwareFromZipAsync(string zipPath)
        {
            var extractedFiles = new List<string>();
            var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try
            {
                await Task.Run(() => ZipFile.ExtractToDirectory(zipPath, tempPath));
                extractedFiles.AddRange(Directory.GetFiles(tempPath, "*.dfw", SearchOption.AllDirectories));
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Failed to extract ZIP: {zipPath}\n{ex.Message}";
                IsErrorMessage = true;
            }

            return extractedFiles;
        }

        /// <summary>
        /// Only .dfw files in the folder are passed on, so ZIP archives inside it are not expanded
        /// here, unlike folders chosen through LoadFile.
        /// </summary>
        private async void LoadFolder(string folderName)
        {
            try
            {
                if (string.IsNullOrEmpty(folderName))
                {
                    using var dialog = new FolderBrowserDialog();
                    if (dialog.ShowDialog() == DialogResult.OK)
                        folderName = dialog.SelectedPath;
                    else
                        return;
                }

                var firmwareFiles = Directory.GetFiles(folderName, "*.dfw", SearchOption.AllDirectories);

                await ProcessSelectionsAsync(firmwareFiles);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                IsErrorMessage = true;
            }
        }

        /// <summary>
        /// Builds the same key as the storage subfolder. A file already in the key's list, by
        /// FirmwareFile equality, is not added again, and the version list is refreshed only when
        /// something was added.
        /// </summary>
        private void AddFirmwareIfMissing(FirmwareFile firmwareFile)
        {
            var archAndFirmwareString = $"{firmwareFile.DeviceArchitecture} - {firmwareFile.MainFirmwareVersion}";

            if (!_firmwareDictionary.TryGetValue(archAndFirmwareString, out var firmwareFileList))
            {
                firmwareFileList = new List<FirmwareFile>();
                _firmwareDictionary[archAndFirmwareString] = firmwareFileList;
            }

            if (!firmwareFileList.Contains(firmwareFile))
            {
                firmwareFileList.Add(firmwareFile);
                RefreshFirmwareVersions();
            }
        }

        /// <summary>
        /// A null, empty or unknown selection, including the placeholder text, is reported in a
        /// message box and nothing is uploaded.
        /// </summary>
        private async Task UpdateFirmware()
        {
            if (string.IsNullOrEmpty(SelectedFile) || !_firmwareDictionary.TryGetValue(SelectedFile, out var selectedFirmwareFiles))
            {
                MessageBox.Show("Selected firmware file is invalid");
                return;
            }

            await UploadFirmwareToEachDevice(selectedFirmwareFiles);
        }

        /// <summary>
        /// Starts one pool task per checked row and waits for all of them. The checked rows are
        /// copied to a list first because successful uploads remove rows from _devices while this
        /// runs.
        /// </summary>
        private async Task UploadFirmwareToEachDevice(IEnumerable<FirmwareFile> firmwareFiles)
        {
            var uploadTasks = new List<Task>();

            foreach (var device in _devices.Where(d => d.IsChecked).ToList())
            {
                // Uses the first file in the chosen version whose FirmwareModel equals the row's
                // model number; rows with no matching file are skipped without a message.
                var firmware = firmwareFiles.FirstOrDefault(f => f.FirmwareModel == device.ModelNumber);
                if (firmware == null)
                    continue;

                var uploadTask = Task.Run(async () =>
                {
                    var progressReached100 = new TaskCompletionSource<bool>();

                    // Reports set the row's progress, and the first report of 100 or more
                    // completes the source that the code below waits on.
                    var progress = new Progress<long>(p =>
                    {
                        device.Progress = p;

                        if (p >= 100)
                        {
                            progressReached100.TrySetResult(true);
                        }
                    });

                    try
                    {
                        using (var firmwareFileUploader = _firmwareFileUploader.CreateExport())
                        {
                            await firmwareFileUploader.Value.UploadAsync(
                                firmware.FileLocation,
                                device.DeviceIpAddressString,
                                progress);
                        }

                        // The row is removed only after both the upload call returns and progress
                        // has reached 100. The one-second pause keeps the finished state visible
                        // first, and the removal runs on the dispatcher because _devices drives
                        // the UI.
                        await progressReached100.Task;
                        await Task.Delay(1000);

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            _devices.Remove(device);
                            FilterDevices();
                        });
                    }
                    catch (Exception)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            device.Progress = 0;
                        });
                    }
                });

                uploadTasks.Add(uploadTask);
            }

            await Task.WhenAll(uploadTasks);
        }
    }
}
