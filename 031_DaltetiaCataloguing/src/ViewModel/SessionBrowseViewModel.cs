/*
 * Drives a session browser that shows either a saved session file or the live current session, and
 * a per-row view model that pairs a session-file entry with a live device. SessionFileSelected and
 * ShowCurrentSession switch between the two modes through IsShowingCurrentSession, and each mode
 * fills its own display state: the Session setter repopulates a grouped device view, while the
 * live mode rebuilds cached device and screenshot data on the UI thread before raising change
 * notifications. MatchStatusViewModel holds match, validation, retry and applied-value state for
 * one pairing, and acts as a drag-and-drop target that copies rack placement between the dragged
 * item and LiveInfo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LiteDB;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Comparison;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Session;

namespace Daltetia.Cataloguing.ViewModel
{
    /// <summary>
    /// Exported to MEF with a shared creation policy, so every importer from the same container
    /// receives one instance, and the state below is seen by all of them.
    /// </summary>
    [Export(typeof(SessionBrowseViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SessionBrowseViewModel : BindableBase, IDisposable
    {
        private readonly GroupsContributionModelsCollection _contribution;
        private readonly GroupsSupervisorProvider _groupies;
        private readonly IDeviceSessionProvider _deviceSessionProvider;
        private readonly ISessionDeviceUpdateFactory _deviceSessionUpdateAdapterFactoryProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly DelegateCommand _startCommand;

        private IDatabaseAggregator _databaseGatherer;
        private ISessionFileReader _sessionFileReader;
        /// <summary>
        /// Keyed by the normalized rack location followed by the normalized rack position;
        /// CreateAndUpdateVirtualDevices fills it with TryAdd, so the first device stored under a
        /// key stays there.
        /// </summary>
        private ConcurrentDictionary<string, SessionDevice> _devicesClonesToApply;

        private SessionModel _sessionModel;

        // Current Session (Live) tracking
        private DateTime _lastActivationTime = DateTime.Now;
        /// <summary>
        /// Set only by ShowCurrentSession and kept when switching to a saved session, so
        /// CurrentSession still returns the last live model afterwards.
        /// </summary>
        private CurrentSessionModel _currentSessionModel;
        private bool _isShowingCurrentSession;
        private object _devicesLock = new object();
        private readonly AttachedDeviceSupervisors _supervisors;

        // Cached display data for the current session
        private List<LiveDeviceDisplayInfo> _cachedCurrentSessionDevices = new List<LiveDeviceDisplayInfo>();
        /// <summary>
        /// Decoded once by UpdateCachedScreenshot, so bindings reading CurrentSessionScreenshot do
        /// not decode the bytes on each read.
        /// </summary>
        private BitmapImage _cachedCurrentSessionScreenshot;

        /// <summary>
        /// Backing store for SessionFileDevices; the Session setter clears and refills it whenever
        /// a saved session is shown or cleared.
        /// </summary>
        private readonly ObservableCollection<DeviceInfoState> _sessionFileDevices = new ObservableCollection<DeviceInfoState>();
        public ICommand StartCommand => _startCommand;
        private ICollectionView _sessionFileDevicesView;

        /// <summary>
        /// MEF calls this constructor with all dependencies; nothing here subscribes to events or
        /// loads data, that happens later through the internal entry points.
        /// </summary>
        [ImportingConstructor]
        internal SessionBrowseViewModel(IEventAggregator eventAggregator, AttachedDeviceSupervisors supervisors, IDatabaseAggregator gatherer
            , ISessionFileReader sessionFileReader
            , GroupsContributionModelsCollection contribution, GroupsSupervisorProvider groupies
            , IDeviceSessionProvider deviceSessionProvider, ISessionDeviceUpdateFactory deviceSessionUpdateAdapterFactoryProvider)
        {
            _databaseGatherer = gatherer;
            _sessionFileReader = sessionFileReader;
            _eventAggregator = eventAggregator;
            _supervisors = supervisors;
            _contribution = contribution;
            _groupies = groupies;
            _deviceSessionProvider = deviceSessionProvider;
            _deviceSessionUpdateAdapterFactoryProvider = deviceSessionUpdateAdapterFactoryProvider;
            _devicesClonesToApply = new ConcurrentDictionary<string, SessionDevice>();

            // The default view is shared by every binding to this collection, so the grouping and
            // sorting set here apply to all of them.
            _sessionFileDevicesView = CollectionViewSource.GetDefaultView(_sessionFileDevices);
            // Groups devices by rack location and sorts by location and then position, so each
            // group lists its devices in position order.
            _sessionFileDevicesView.GroupDescriptions.Add(new PropertyGroupDescription("SourceInfo.RackLocation"));
            _sessionFileDevicesView.SortDescriptions.Add(new SortDescription("SourceInfo.RackLocation", ListSortDirection.Ascending));
            _sessionFileDevicesView.SortDescriptions.Add(new SortDescription("SourceInfo.RackPosition", ListSortDirection.Ascending));
        }

        public ICollectionView SessionFileDevices => _sessionFileDevicesView;

        /// <summary>
        /// Walks the folder tree depth first, setting each item's ParentFolder to the folder
        /// containing it and descending into child folders; an empty folder ends the recursion, and
        /// depth equals the nesting depth of the tree.
        /// </summary>
        private void RebuildParentReferences(SessionFolder folder)
        {
            foreach (var item in folder.Items)
            {
                item.ParentFolder = folder;

                if (item is SessionFolder childFolder)
                {
                    RebuildParentReferences(childFolder);
                }
            }
        }

        // Session file opened — switch to file viewer
        internal void SessionFileSelected(SessionModel model)
        {
            // The mode flag is switched before Session is set, so views bound to
            // IsShowingSavedSession are already visible when the device list and screenshots are
            // refreshed.
            IsShowingCurrentSession = false;
            Session = model;
        }

        // Switch to current session viewer
        internal void ShowCurrentSession(CurrentSessionModel currentSession)
        {
            // Runs on the UI thread because the device cache is meant to be built there and the
            // BitmapImage is created there; both caches are rebuilt before any notification so
            // bindings read the new values.
            SafeGuiInvoker.TryInvoke(() =>
            {
                _currentSessionModel = currentSession;
                UpdateCachedDeviceList();
                UpdateCachedScreenshot();
                IsShowingCurrentSession = true;
                // Setting Session to null empties the saved-session device list and makes
                // Screenshots return an empty list.
                Session = null; // clear file session display
                RaisePropertyChanged(nameof(CurrentSession));
                RaisePropertyChanged(nameof(CurrentSessionDeviceCount));
                RaisePropertyChanged(nameof(CurrentSessionLastUpdated));
                RaisePropertyChanged(nameof(HasCurrentSessionScreenshot));
                RaisePropertyChanged(nameof(CurrentSessionScreenshot));
                RaisePropertyChanged(nameof(CurrentSessionDevices));
            }, true);
        }

        // Refresh only while showing current session
        internal void RefreshCurrentSession()
        {
            // Does nothing while a saved session is shown or before any live model has been given.
            if (_isShowingCurrentSession && _currentSessionModel != null)
            {
                SafeGuiInvoker.TryInvoke(() =>
                {
                    UpdateCachedDeviceList();
                    RaisePropertyChanged(nameof(CurrentSessionDeviceCount));
                    RaisePropertyChanged(nameof(CurrentSessionLastUpdated));
                    RaisePropertyChanged(nameof(CurrentSessionDevices));
                    RaisePropertyChanged(nameof(HasCurrentSessionScreenshot));
                    // The screenshot is not decoded again here, so CurrentSessionScreenshot keeps
                    // the bitmap from the last ShowCurrentSession call even though this
                    // notification makes bindings read it again.
                    RaisePropertyChanged(nameof(CurrentSessionScreenshot));
                }, true);
            }
        }

        public bool IsShowingCurrentSession
        {
            get => _isShowingCurrentSession;
            // Raises both notifications on every assignment, including assignments of an unchanged
            // value, because IsShowingSavedSession is derived from the same field.
            private set
            {
                _isShowingCurrentSession = value;
                RaisePropertyChanged(nameof(IsShowingCurrentSession));
                RaisePropertyChanged(nameof(IsShowingSavedSession));
            }
        }

        public bool IsShowingSavedSession => !_isShowingCurrentSession;

        public CurrentSessionModel CurrentSession => _currentSessionModel;

        public int CurrentSessionDeviceCount => _currentSessionModel?.DeviceCount ?? 0;

        /// <summary>
        /// With no live model this falls back to the current time, so the value changes on every
        /// read.
        /// </summary>
        public DateTime CurrentSessionLastUpdated => _currentSessionModel?.LastUpdated ?? DateTime.Now;


        /// <summary>
        /// True only for a non-null, non-empty byte array; it does not test whether the bytes
        /// decode.
        /// </summary>
        public bool HasCurrentSessionScreenshot => _currentSessionModel?.ScreenshotData != null && _currentSessionModel.ScreenshotData.Length > 0;

        public BitmapImage CurrentSessionScreenshot => _cachedCurrentSessionScreenshot;

        public List<LiveDeviceDisplayInfo> CurrentSessionDevices => _cachedCurrentSessionDevices;

        private bool _isSaving;
        /// <summary>
        /// The properties from here down use SetProperty, which raises PropertyChanged only when
        /// the new value differs from the stored one.
        /// </summary>
        public bool IsSaving
        {
            get => _isSaving;
            set => SetProperty(ref _isSaving, value);
        }

        private string _saveStatusMessage;
        public string SaveStatusMessage
        {
            get => _saveStatusMessage;
            set => SetProperty(ref _saveStatusMessage, value);
        }

        private string _saveErrorMessage;
        public string SaveErrorMessage
        {
            get => _saveErrorMessage;
            set => SetProperty(ref _saveErrorMessage, value);
        }

        private string _saveBlockedReason;
        public string SaveBlockedReason
        {
            get => _saveBlockedReason;
            set => SetProperty(ref _saveBlockedReason, value);
        }

        private string _sessionName;
        public string SessionName
        {
            get => _sessionName;
            set => SetProperty(ref _sessionName, value);
        }

        private string _sessionNameError;
        public string SessionNameError
        {
            get => _sessionNameError;
            set => SetProperty(ref _sessionNameError, value);
        }

        // Call this from UI thread or invoke on it
        private void UpdateCachedDeviceList()
        {
            try
            {
                var list = new List<LiveDeviceDisplayInfo>();

                var virtualDevices = _supervisors?.Virtual?.DevicesCopy;
                if (virtualDevices != null)
                {
                    list.AddRange(virtualDevices.Select(d => new LiveDeviceDisplayInfo(d)));
                }

                var physicalDevices = _supervisors?.Physical?.DevicesCopy;
                if (physicalDevices != null)
                {
                    list.AddRange(physicalDevices.Select(d => new LiveDeviceDisplayInfo(d)));
                }

                // OrderBy is a stable sort, so devices with equal location and position keep
                // virtual-before-physical order; a new list is assigned so bindings notified of
                // CurrentSessionDevices see a new reference.
                _cachedCurrentSessionDevices = list
                    .OrderBy(d => d.RackLocation)
                    .ThenBy(d => d.RackPosition)
                    .ToList();
            }
            catch (Exception ex)
            {
                // On failure the previous cached list is left in place and the exception is
                // published for logging instead of being thrown to the caller.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                {
                    Exception = ex,
                    Details = "Failed to enumerate devices for current session display.",
                    Title = "SessionBrowseViewModel UpdateCachedDeviceList"
                });
            }
        }

        private void UpdateCachedScreenshot()
        {
            try
            {
                // Clears the cache when the model has no screenshot bytes, so a screenshot from an
                // earlier model is not shown.
                if (!HasCurrentSessionScreenshot)
                {
                    _cachedCurrentSessionScreenshot = null;
                    return;
                }

                var bitmap = new BitmapImage();
                using (var stream = new MemoryStream(_currentSessionModel.ScreenshotData))
                {
                    bitmap.BeginInit();
                    bitmap.StreamSource = stream;
                    // OnLoad makes EndInit decode the whole image at once, which lets the stream
                    // be disposed at the end of the using block; without it the bitmap would read
                    // from a closed stream later.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                }

                _cachedCurrentSessionScreenshot = bitmap;
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                {
                    Exception = ex,
                    Details = "Failed to decode screenshot for current session display.",
                    Title = "SessionBrowseViewModel UpdateCachedScreenshot"
                });
                // After a decode failure the cache is null while HasCurrentSessionScreenshot can
                // still be true, because that property checks only the bytes.
                _cachedCurrentSessionScreenshot = null;
            }
        }

        // Saved Session
        public SessionModel Session
        {
            get => _sessionModel;
            private set
            {
                // The device list is always cleared first; a null model or a model with null
                // Devices leaves it empty.
                _sessionModel = value;
                _sessionFileDevices.Clear();
                if (value?.Devices != null)
                {
                    foreach (var device in value.Devices)
                    {
                        _sessionFileDevices.Add(device);
                    }
                }
                RaisePropertyChanged(nameof(Session));
                // Screenshots is computed from Session, so it is raised here to make bindings
                // decode it again.
                RaisePropertyChanged(nameof(Screenshots));
            }
        }

        /// <summary>
        /// Decodes every screenshot on each read and returns new BitmapImage objects each time;
        /// null or empty entries are skipped and entries that fail to decode are dropped, so three
        /// raw entries with one null and one corrupt give a list of one.
        /// </summary>
        public List<BitmapImage> Screenshots
        {
            get
            {
                var bitmaps = new List<BitmapImage>();

                if (this.Session?.Screenshots == null || !this.Session.Screenshots.Any())
                    return bitmaps; // empty list

                foreach (var rawImage in this.Session.Screenshots)
                {
                    if (rawImage == null || rawImage.Length == 0) continue;

                    try
                    {
                        var bitmap = new BitmapImage();
                        using (var ms = new MemoryStream(rawImage))
                        {
                            bitmap.BeginInit();
                            bitmap.StreamSource = ms;
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                        }
                        bitmaps.Add(bitmap);
                    }
                    catch
                    {
                        // ignore bad images
                    }
                }

                return bitmaps;
            }
        }

        /// <summary>
        /// Builds the event payload from the device's source info together with the current brand,
        /// records the device under its rack key, then publishes the request to create a virtual
        /// device in that rack slot.
        /// </summary>
        private void CreateAndUpdateVirtualDevices(SessionDevice sessionDevice)
        {
            var sourceDeviceInfo = sessionDevice.SourceDeviceInfo;

            NewRackedVirtualDeviceInfo eventArgs = new NewRackedVirtualDeviceInfo
            {
                OemBrandId = CurrentBrandPrincipal.CurrentBrand.Id,
                OemBrandName = CurrentBrandPrincipal.CurrentBrand.Name,
                DeviceName = sourceDeviceInfo.OemModelName,
                ModelNo = sourceDeviceInfo.ModelNo,
                InterfaceNo = sourceDeviceInfo.InterfaceNo,
                OemModelName = sourceDeviceInfo.OemModelName,
                Architecture = sourceDeviceInfo.Architecture,
                InputChannelCount = sourceDeviceInfo.InputChannelCount,
                OutputChannelCount = sourceDeviceInfo.OutputChannelCount,
                IsDanteInstalled = sourceDeviceInfo.IsDanteInstalled,
                RackLocation = sourceDeviceInfo.RackLocation,
                RackPosition = sourceDeviceInfo.RackPosition
            };

            // The key concatenates the normalized location and the normalized position into one
            // string.
            var key = RackFormatter.NormalizeToTwoDigits(sourceDeviceInfo.RackLocation)
            + RackFormatter.NormalizeToTwoDigits(sourceDeviceInfo.RackPosition);
            // If the key is already present, TryAdd leaves the existing device in place and this
            // one is not stored, but the event below is still published.
            _devicesClonesToApply.TryAdd(key, sessionDevice);

            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(eventArgs);
        }

        private bool _disposed;

        /// <summary>
        /// The flag makes repeated Dispose calls do nothing; with disposing false only the flag is
        /// set.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _groupies?.Dispose();
                _contribution?.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
    /// <summary>
    /// Holds the state for one pairing of a session-file entry (SessionInfo) and a live device
    /// (LiveInfo): match level, progress, validation result, retry counters and applied values,
    /// plus drop handling that moves rack placement between them.
    /// </summary>
    public class MatchStatusViewModel : BindableBase, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Status text values for a pairing.
        /// </summary>
        internal const string StatusMatch = "Match";
        internal const string StatusDuplicate = "Duplicate";
        internal const string StatusUnmatched = "Unmatched";
        private bool _showProgress = false;
        private bool _isIndeterminate = false;
        private StatusLevel _validationLevel = StatusLevel.None;
        private StatusLevel _matchLevel = StatusLevel.None;
        private string _statusMessage;
        private int _matchProgress;
        private bool _isLiveVisible = true;
        private bool _isSessionVisible = true;
        private EntityComparisonResult _validationResult;
        private bool _isValidating;
        private bool _isValidationResultVisible;
        private string _validationStatus;
        private int _retryAttempt;
        private int _retryMismatchCount;
        private SessionFileFileViewModelBase _sessionInfo;
        private SessionFileDeviceViewModelBase _liveInfo;
        private string _validationTooltip;
        private IReadOnlyList<SessionEntityValue> _appliedValues;

        public bool IsLiveVisible
        {
            get { return _isLiveVisible; }
            set
            {
                // The derived arrow-head property is raised only when the visibility actually
                // changes.
                if (SetProperty(ref _isLiveVisible, value))
                    RaisePropertyChanged(nameof(IsLiveArrowHeadVisible));
            }
        }

        /// <summary>
        /// Arrow heads appear only for a successful match on a visible side; with MatchLevel
        /// Success and IsLiveVisible false, the live arrow is hidden and the session arrow still
        /// shows.
        /// </summary>
        public bool IsLiveArrowHeadVisible => MatchLevel == StatusLevel.Success && IsLiveVisible;
        public bool IsSessionArrowHeadVisible => MatchLevel == StatusLevel.Success && IsSessionVisible;

        public bool IsSessionVisible
        {
            get { return _isSessionVisible; }
            set
            {
                if (SetProperty(ref _isSessionVisible, value))
                    RaisePropertyChanged(nameof(IsSessionArrowHeadVisible));
            }
        }

        /// <summary>
        /// True when there is no LiveInfo or its rack location is null, empty or whitespace.
        /// </summary>
        public bool IsRackLocationEmpty => string.IsNullOrWhiteSpace(LiveInfo?.RackLocation);

        public StatusLevel MatchLevel
        {
            get => _matchLevel;
            set
            {
                if (SetProperty(ref _matchLevel, value))
                {
                    RaisePropertyChanged(nameof(IsLiveArrowHeadVisible));
                    RaisePropertyChanged(nameof(IsSessionArrowHeadVisible));
                }
            }
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => SetProperty(ref _isIndeterminate, value);
        }

        public SessionFileFileViewModelBase SessionInfo
        {
            get => _sessionInfo;
            set => SetProperty(ref _sessionInfo, value);
        }

        public SessionFileDeviceViewModelBase LiveInfo
        {
            get => _liveInfo;
            set
            {
                // Raised only when a different LiveInfo object is assigned; changing RackLocation
                // on the current LiveInfo, as Drop does, does not raise it here.
                if (SetProperty(ref _liveInfo, value))
                    RaisePropertyChanged(nameof(IsRackLocationEmpty));
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public int MatchProgress
        {
            get => _matchProgress;
            set => SetProperty(ref _matchProgress, value);
        }

        public bool ShowProgress
        {
            get => _showProgress;
            set => SetProperty(ref _showProgress, value);
        }

        public EntityComparisonResult ValidationResult
        {
            get => _validationResult;
            set
            {
                // The three derived mismatch properties are read from ValidationResult, so they
                // are raised together whenever it changes.
                if (SetProperty(ref _validationResult, value))
                {
                    RaisePropertyChanged(nameof(HasMismatches));
                    RaisePropertyChanged(nameof(MismatchCount));
                    RaisePropertyChanged(nameof(Mismatches));
                }
            }
        }

        public bool IsValidating
        {
            get => _isValidating;
            set
            {
                if (SetProperty(ref _isValidating, value))
                    RaisePropertyChanged(nameof(IsRetrying));
            }
        }

        public bool IsValidationResultVisible
        {
            get => _isValidationResultVisible;
            set => SetProperty(ref _isValidationResultVisible, value);
        }

        public string ValidationStatus
        {
            get => _validationStatus;
            set => SetProperty(ref _validationStatus, value);
        }

        public StatusLevel ValidationLevel
        {
            get => _validationLevel;
            set => SetProperty(ref _validationLevel, value);
        }

        public string ValidationTooltip
        {
            get => _validationTooltip;
            set => SetProperty(ref _validationTooltip, value);
        }

        /// <summary>
        /// False when no result is set; otherwise true when the result does not report a match.
        /// </summary>
        public bool HasMismatches => ValidationResult != null && !ValidationResult.IsMatch;
        public int MismatchCount => ValidationResult?.MismatchCount ?? 0;
        /// <summary>
        /// Prefers DisplayMismatches and falls back to the raw Mismatches; it is null when there is
        /// no result.
        /// </summary>
        public IReadOnlyList<EntityValueMismatch> Mismatches =>
            ValidationResult?.DisplayMismatches ?? ValidationResult?.Mismatches;

        public int RetryAttempt
        {
            get => _retryAttempt;
            set
            {
                if (SetProperty(ref _retryAttempt, value))
                    RaisePropertyChanged(nameof(IsRetrying));
            }
        }

        public int RetryMismatchCount
        {
            get => _retryMismatchCount;
            set => SetProperty(ref _retryMismatchCount, value);
        }

        /// <summary>
        /// Both RetryAttempt and IsValidating raise this property; with attempt 2 it is true while
        /// validating and becomes false once IsValidating is set to false.
        /// </summary>
        public bool IsRetrying => RetryAttempt > 0 && IsValidating;

        public IReadOnlyList<SessionEntityValue> AppliedValues
        {
            get => _appliedValues;
            set
            {
                // All five count and flag properties are derived from AppliedValues, so any new
                // list raises all of them.
                if (SetProperty(ref _appliedValues, value))
                {
                    RaisePropertyChanged(nameof(AppliedValuesCount));
                    RaisePropertyChanged(nameof(MappedValuesCount));
                    RaisePropertyChanged(nameof(UnmappedValuesCount));
                    RaisePropertyChanged(nameof(HasAppliedValues));
                    RaisePropertyChanged(nameof(HasUnmappedValues));
                }
            }
        }

        public int AppliedValuesCount => AppliedValues?.Count ?? 0;
        /// <summary>
        /// Each count enumerates the list on every read; mapped plus unmapped always equals
        /// AppliedValuesCount, and all three are zero for a null list.
        /// </summary>
        public int MappedValuesCount => AppliedValues?.Count(v => v.HasDisplayNameMapping) ?? 0;
        public int UnmappedValuesCount => AppliedValues?.Count(v => !v.HasDisplayNameMapping) ?? 0;
        public bool HasAppliedValues => AppliedValuesCount > 0;
        public bool HasUnmappedValues => UnmappedValuesCount > 0;

        /// <summary>
        /// Only session-device and session-file view models get the Move effect here; other data
        /// gets no effect assigned by this handler.
        /// </summary>
        public void DragEnter(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            if (dropInfo.Data is SessionFileDeviceViewModelBase || dropInfo.Data is SessionFileFileViewModelBase)
            {
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void DragLeave(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
        }

        public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            if (dropInfo.Data is SessionFileDeviceViewModelBase || dropInfo.Data is SessionFileFileViewModelBase)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.Data = dropInfo.Data;
            }
        }

        /// <summary>
        /// Without a live device there is nothing to copy to or from, so the drop is ignored. The
        /// type checks run in order, so data matching both types takes the first branch: a dragged
        /// session device takes the live rack location but keeps its own position, while a dragged
        /// session file pushes both its source location and position onto LiveInfo.
        /// </summary>
        public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            if (LiveInfo == null) return;

            if (dropInfo.Data is SessionFileDeviceViewModelBase sessionDevice)
            {
                sessionDevice.RackLocation = LiveInfo.RackLocation;
            }
            else if (dropInfo.Data is SessionFileFileViewModelBase sessionFile)
            {
                LiveInfo.RackLocation = sessionFile.SourceInfo.RackLocation;
                LiveInfo.RackPosition = sessionFile.SourceInfo.RackPosition;
            }
        }
    }

    /// <summary>
    /// Adds nothing to its base type; it only passes the device state through to the base
    /// constructor.
    /// </summary>
    internal sealed class SessionFileDeviceViewModel : SessionFileFileViewModelBase
    {
        public SessionFileDeviceViewModel(DeviceInfoState deviceInfoState)
            : base(deviceInfoState)
        {
        }
    }
}
