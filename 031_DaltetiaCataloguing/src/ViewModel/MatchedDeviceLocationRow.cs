/*
 * Keeps, for one rack location, the devices read from session files and the live devices, and
 * rebuilds a list of match rows that pairs them by rack position whenever either list changes.
 * Add, Remove and Clear change the lists under locks, and each change runs UpdateMatchStatus,
 * which snapshots both lists into lookups and then refills _matches on the GUI thread.
 * Drag-and-drop either gives a live device a new numeric position through the coordinator or
 * copies a session file's placement onto a row's live device. Dispose detaches every event
 * handler.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Daltetia.IO;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Cataloguing.ViewModel;

public sealed class MatchedDeviceLocationRow : BindableBase, IDropTarget, IDisposable
{
    private bool _disposed;

    /// <summary>
    /// Devices read from session files. The list is locked on itself, and any change triggers a
    /// full rebuild of _matches.
    /// </summary>
    private readonly ObservableCollection<SessionFileFileViewModelBase> _sessionFileDevices =
        new ObservableCollection<SessionFileFileViewModelBase>();
    /// <summary>
    /// Live devices, unfiltered. The virtual-device filter is applied only when _matches is
    /// rebuilt, so IsEmpty and the lookup methods still see hidden devices.
    /// </summary>
    private readonly ObservableCollection<SessionFileDeviceViewModelBase> _liveDevices =
        new ObservableCollection<SessionFileDeviceViewModelBase>();
    /// <summary>
    /// Rows shown for this location. UpdateMatchStatus replaces them wholesale on the GUI thread.
    /// The list is locked on itself, which is the same object registered for WPF collection
    /// synchronization.
    /// </summary>
    private readonly ObservableCollection<MatchStatusViewModel> _matches =
        new ObservableCollection<MatchStatusViewModel>();

    /// <summary>
    /// This is the default view of _matches, the same instance on each call, so the Refresh after a
    /// rebuild reaches the view bound in the UI.
    /// </summary>
    public ICollectionView Matches => CollectionViewSource.GetDefaultView(_matches);
    public string RackLocation => _rackLocation;

    public string SessionFileRackLocation => GetSessionFileRackName();

    private readonly string _rackLocation;
    /// <summary>
    /// Not readonly because UpdateRackLocationNameMap swaps in a copy, while the constructor keeps
    /// the caller's dictionary as passed.
    /// </summary>
    private Dictionary<string, string> _sessionFileRackLocationNameMap;
    private readonly RackLocationNameMapProvider _rackLocationNameMapProvider;
    private readonly IRackPositionCoordinator _rackPositionCoordinator;
    /// <summary>
    /// Read on each rebuild rather than stored as a bool, so a changed setting applies at the next
    /// UpdateMatchStatus, for example through RefreshVirtualDeviceVisibility.
    /// </summary>
    private readonly Func<bool> _hideVirtualDevices;


    /// <summary>
    /// True if this location has no devices in either session files or connected devices.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            // Locks the live list before the session list, the same order used wherever both are
            // held.
            lock (_liveDevices)
            lock (_sessionFileDevices)
            {
                return _liveDevices.Count == 0 && _sessionFileDevices.Count == 0;
            }
        }
    }

    /// <summary>
    /// True if this location has devices from session files.
    /// </summary>
    public bool HasSessionDevices
    {
        get
        {
            lock (_sessionFileDevices)
            {
                return _sessionFileDevices.Count > 0;
            }
        }
    }

    /// <summary>
    /// Looks up the session-file display name for this location and falls back to the normalized
    /// location code when the map has no entry.
    /// </summary>
    private string GetSessionFileRackName()
    {
        return _sessionFileRackLocationNameMap.TryGetValue(RackFormatter.NormalizeToTwoDigits(_rackLocation), out string rack) ? rack : _rackLocation;
    }

    /// <summary>
    /// Gets the live/device rack location name.
    /// </summary>
    public string LiveDeviceRackLocation
    {
        get
        {
            // The provider is asked on each read, so raising the change after NamesUpdated is
            // enough to show a refreshed name.
            return _rackLocationNameMapProvider.TryGetRackName(_rackLocation, out string rack) ? rack : _rackLocation;
        }
    }

    public MatchedDeviceLocationRow(
        string rackLocation,
        Dictionary<string, string> sessionFileRackLocationNameMap,
        RackLocationNameMapProvider rackLocationNameMapProvider,
        IRackPositionCoordinator rackPositionCoordinator,
        Func<bool> hideVirtualDevices)
    {
        // Stored normalized so that lookups in both name maps and the coordinator call in Drop all
        // use one form of the code.
        _rackLocation = RackFormatter.NormalizeToTwoDigits(rackLocation);

        _sessionFileDevices.CollectionChanged += sessionFiles_Changed;
        _liveDevices.CollectionChanged += liveDevices_Changed;

        // Dispatched asynchronously to the GUI thread. It registers _matches itself as the lock
        // WPF takes, which matches the lock(_matches) blocks below.
        SafeGuiInvoker.InvokeAsync(() =>
        {
            BindingOperations.EnableCollectionSynchronization(_matches, _matches);
        });

        _sessionFileRackLocationNameMap = sessionFileRackLocationNameMap;
        _rackLocationNameMapProvider = rackLocationNameMapProvider;
        _rackPositionCoordinator = rackPositionCoordinator;
        // A null callback means virtual devices are never hidden.
        _hideVirtualDevices = hideVirtualDevices ?? (() => false);

        // Subscribe to rack name updates
        _rackLocationNameMapProvider.NamesUpdated += RackLocationNameMapUpdated;
    }

    private void RackLocationNameMapUpdated(object sender, Dictionary<string, string> e)
    {
        // The live rack name may change when the provider refreshed its map.
        // Trigger property notification to update binding.
        RaisePropertyChanged(nameof(LiveDeviceRackLocation));
    }



    private void liveDevices_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateMatchStatus();
    }

    private void sessionFiles_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateMatchStatus();
        // Only the session list affects HasSessionDevices, so it is raised here and not when the
        // live list changes.
        RaisePropertyChanged(nameof(HasSessionDevices));
    }

    /// <summary>
    /// Rebuilds every row for this location from scratch. It runs on each change to either list and
    /// from the refresh methods.
    /// </summary>
    private void UpdateMatchStatus()
    {
        ILookup<string, SessionFileFileViewModelBase> sessionsByRackPosition;

        // The lookups are built inside the locks so that the GUI callback later works on snapshots
        // rather than on the shared lists.
        lock (_sessionFileDevices)
        {
            sessionsByRackPosition =
                _sessionFileDevices.ToLookup(c => RackFormatter.NormalizeToTwoDigits(c.SourceInfo.RackPosition));
        }

        ILookup<string, SessionFileDeviceViewModelBase> liveDevicesByRackPosition;

        lock (_liveDevices)
        {
            // ToList forces the lazy filter to run while the lock is held.
            var liveDevices = LiveDeviceVisibilityFilter.Visible(
                _liveDevices,
                _hideVirtualDevices(),
                c => c.IsVirtual)
                .ToList();

            // Keys on both sides are normalized the same way, so positions from session files and
            // live devices can meet. The union of keys is then ordered by integer value, and
            // non-numeric keys count as 0 and sort first: "A", "02", "10".
            liveDevicesByRackPosition =
                liveDevices.ToLookup(c => RackFormatter.NormalizeToTwoDigits(c.RackPosition));
        }

        // Get unique positions in order
        var rackPositions = sessionsByRackPosition.Select(c => c.Key)
            .Union(liveDevicesByRackPosition.Select(c => c.Key))
            .Distinct()
            .OrderBy(c => int.TryParse(c, out int position) ? position : 0)
            .ToList();

        // The rebuild is posted rather than run inline, so _matches can still hold the previous
        // rows right after a list change.
        SafeGuiInvoker.InvokeAsync(() =>
        {
            lock (_matches)
            {
                // Rows are rebuilt entirely rather than updated, so every row object is new after
                // each change.
                _matches.Clear();

                foreach (var rackPosition in rackPositions)
                {
                    // Indexing an ILookup with a missing key yields an empty sequence, so a
                    // position seen on only one side counts zero on the other.
                    var sessions = sessionsByRackPosition[rackPosition].ToList();
                    var lives = liveDevicesByRackPosition[rackPosition].ToList();

                    // Exactly one device on each side is a Match. Both sides present with more
                    // than one on either side is Duplicate. One side empty is Unmatched.
                    if (sessions.Count == 1 && lives.Count == 1)
                    {
                        _matches.Add(new MatchStatusViewModel
                        {
                            SessionInfo = sessions[0],
                            LiveInfo = lives[0],
                            StatusMessage = "Match",
                            MatchLevel = StatusLevel.Success,
                        });
                    }
                    else if (sessions.Count > 0 && lives.Count > 0)
                    {
                        // Create pairs by list index
                        var pairs = ZipLongest(lives, sessions,
                            (l, s) => new MatchStatusViewModel
                            {
                                IsLiveVisible = l != null,
                                IsSessionVisible = s != null,
                                LiveInfo = l ?? new VirtualSessionFileDeviceViewModel(null, null, _rackPositionCoordinator),
                                SessionInfo = s ?? new SessionFileDeviceViewModel(new DeviceInfoState()),
                                StatusMessage = "Duplicate",
                                MatchLevel = StatusLevel.Error,
                            });

                        // For example, two live devices and one session file at a position give
                        // two Duplicate rows. The second row has a placeholder session entry with
                        // IsSessionVisible false, and placeholders keep both infos non-null.
                        _matches.AddRange(pairs);
                    }
                    else
                    {
                        // No match
                        var pairs = ZipLongest(lives, sessions,
                            (l, s) => new MatchStatusViewModel
                            {
                                IsLiveVisible = l != null,
                                IsSessionVisible = s != null,
                                LiveInfo = l ?? new VirtualSessionFileDeviceViewModel(null, null, _rackPositionCoordinator),
                                SessionInfo = s ?? new SessionFileDeviceViewModel(new DeviceInfoState()),
                                StatusMessage = "Unmatched",
                                MatchLevel = StatusLevel.Warning,
                            });
                        // Here one side is empty, so each device gets its own row opposite a
                        // hidden placeholder.
                        _matches.AddRange(pairs);
                    }
                }
            }

            Matches.Refresh();
        });
    }


    /// <summary>
    /// Pairs items by index like Zip but continues to the end of the longer sequence, passing
    /// default (null for reference types) for the side that has run out. For example, 3 live
    /// devices and 1 session file give 3 results. It is lazy, so nothing runs until enumerated,
    /// which AddRange does.
    /// </summary>
    static IEnumerable<T> ZipLongest<T1, T2, T>(IEnumerable<T1> first, IEnumerable<T2> second,
                                                    Func<T1, T2, T> operation)
    {
        using (var iter1 = first.GetEnumerator())
        using (var iter2 = second.GetEnumerator())
        {
            while (iter1.MoveNext())
            {
                if (iter2.MoveNext())
                {
                    yield return operation(iter1.Current, iter2.Current);
                }
                else
                {
                    yield return operation(iter1.Current, default);
                }
            }

            while (iter2.MoveNext())
            {
                yield return operation(default, iter2.Current);
            }
        }
    }

    /// <summary>
    /// Removing raises CollectionChanged inside the lock, so the rebuild snapshot runs while
    /// _liveDevices is held.
    /// </summary>
    internal void Remove(SessionFileDeviceViewModelBase c)
    {
        lock (_liveDevices)
        {
            _liveDevices.Remove(c);
        }
    }

    internal void Add(IEnumerable<SessionFileDeviceViewModelBase> value)
    {
        lock (_liveDevices)
        {
            _liveDevices.AddRange(value);
        }
    }

    /// <summary>
    /// Takes _liveDevices before _sessionFileDevices because the change handler locks the live list
    /// while the session lock is held. Acquiring live first keeps the same live-then-session order
    /// that a live-list change produces.
    /// </summary>
    internal void Remove(SessionFileFileViewModelBase item)
    {
        lock (_liveDevices)
        lock (_sessionFileDevices)
        {
            _sessionFileDevices.Remove(item);
        }
    }

    /// <summary>
    /// Uses the same lock order as the Remove above, for the same reason.
    /// </summary>
    internal void Add(List<SessionFileFileViewModelBase> value)
    {
        lock (_liveDevices)
        lock (_sessionFileDevices)
        {
            _sessionFileDevices.AddRange(value);
        }
    }

    /// <summary>
    /// Compares Device by reference and copies the matches to a list inside the lock, so callers
    /// get a snapshot.
    /// </summary>
    internal IEnumerable<SessionFileDeviceViewModelBase> GetLiveDevices(IDevice device)
    {
        lock (_liveDevices)
        {
            return _liveDevices.Where(c => ReferenceEquals(c.Device, device)).ToList();
        }
    }

    internal bool ContainsLiveDevice(IDevice device)
    {
        lock (_liveDevices)
        {
            return _liveDevices.Any(c => ReferenceEquals(c.Device, device));
        }
    }

    /// <summary>
    /// Searches the current rows, which lag behind list changes until the posted rebuild has run.
    /// Returns null when no row's session or live position normalizes to the given one.
    /// </summary>
    internal MatchStatusViewModel GetStatusAtPosition(string rackPosition)
    {
        lock (_matches)
        {
            var normalizedPosition = RackFormatter.NormalizeToTwoDigits(rackPosition);
            var matchVM = _matches.FirstOrDefault(c =>
                RackFormatter.NormalizeToTwoDigits(c.SessionInfo?.SourceInfo?.RackPosition) == normalizedPosition
                || RackFormatter.NormalizeToTwoDigits(c.LiveInfo?.RackPosition) == normalizedPosition);

            return matchVM;
        }
    }

    /// <summary>
    /// Uses the same lock order as Remove. Clearing triggers one rebuild that leaves only Unmatched
    /// rows for live devices.
    /// </summary>
    internal void ClearSessionFileDevices()
    {
        lock (_liveDevices)
        lock (_sessionFileDevices)
        {
            _sessionFileDevices.Clear();
        }
    }

    internal void RefreshMatchStatus()
    {
        UpdateMatchStatus();
    }

    /// <summary>
    /// Rebuilds with the current hide setting. IsEmpty counts the unfiltered lists, and raising it
    /// makes bindings read it again.
    /// </summary>
    internal void RefreshVirtualDeviceVisibility()
    {
        RefreshMatchStatus();
        RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// RackLocation is fixed at construction, so this only asks bindings to read it again.
    /// </summary>
    internal void RefreshRackLocationBinding()
    {
        RaisePropertyChanged(nameof(RackLocation));
    }

    /// <summary>
    /// Accepts both draggable kinds as a move on entry; DragOver chooses the adorner.
    /// </summary>
    public void DragEnter(IDropInfo dropInfo)
    {
        if (dropInfo.Data is SessionFileDeviceViewModelBase ||
            dropInfo.Data is SessionFileFileViewModelBase)
        {
            dropInfo.Effects = DragDropEffects.Move;
        }
    }

    public void DragLeave(IDropInfo dropInfo)
    {
    }

    public void DragOver(IDropInfo dropInfo)
    {
        // Live devices get an insertion marker because their drop index picks a rack position.
        if (dropInfo.Data is SessionFileDeviceViewModelBase)
        {
            dropInfo.Effects = DragDropEffects.Move;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }
        else if (dropInfo.Data is SessionFileFileViewModelBase && !MouseNotOverChild(dropInfo))
        {
            // A session file is accepted when the element hit under the pointer is a child rather
            // than the target visual itself, or when there is no visual target at all.
            dropInfo.Effects = DragDropEffects.Move;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
        }
    }

    public void Drop(IDropInfo dropInfo)
    {
        if (dropInfo.Data is SessionFileDeviceViewModelBase live)
        {
            // A default location and a default position together mean the device has no placement
            // yet, so it goes after the highest position; otherwise the list insert index picks
            // the position. The device's RackLocation is set locally only if the coordinator
            // accepts the new position.
            bool isDefaultLocation = RackFormatter.IsDefaultRackLocation(live.RackLocation);
            bool isDefaultPosition = RackFormatter.IsDefaultPosition(live.RackPosition);


            int newPosition;

            if (isDefaultLocation && isDefaultPosition)
            {
                // Default location and position - append at end as numeric
                newPosition = GetNextAvailableNumericPosition(live);
            }
            else
            {
                // Non-default - calculate position based on drop location
                int insertIndex = dropInfo.InsertIndex;
                newPosition = CalculateTargetPosition(insertIndex, live);
            }

            // Update via the rack position coordinator
            if (_rackPositionCoordinator.TrySetRackPosition(live.Device, _rackLocation, newPosition))
                live.RackLocation = _rackLocation;
        }
        else if (dropInfo.Data is SessionFileFileViewModelBase source)
        {
            // Find the target MatchStatusViewModel from the drop target
            if (dropInfo.TargetItem is MatchStatusViewModel target)
            {
                // Copies the session file's location and position onto the row's live entry. For a
                // row without a live device, that entry is the placeholder made during the
                // rebuild.
                var liveInfo = target.LiveInfo;
                liveInfo.RackLocation = source.SourceInfo.RackLocation;
                liveInfo.RackPosition = source.SourceInfo.RackPosition;
            }
        }
    }

    /// <summary>
    /// Gets the next available numeric position for devices with default position.
    /// </summary>
    private int GetNextAvailableNumericPosition(SessionFileDeviceViewModelBase excludeDevice)
    {
        // Takes the highest numeric position among rows with a live entry, excluding the dragged
        // device, and adds one. For example, "03" and "07" give 8, and no rows give 1. Placeholder
        // live entries count too.
        lock (_matches)
        {
            var maxNumeric = _matches
                .Where(m => m.LiveInfo != null && !ReferenceEquals(m.LiveInfo, excludeDevice))
                .Select(m => GetNumericPosition(m.LiveInfo.RackPosition))
                .DefaultIfEmpty(0)
                .Max();

            return System.Math.Max(1, maxNumeric + 1);
        }
    }

    /// <summary>
    /// Calculates the target position numeric value based on insert index.
    /// </summary>
    private int CalculateTargetPosition(int insertIndex, SessionFileDeviceViewModelBase droppedDevice)
    {
        // Uses rows with a live entry, excluding the dragged device, sorted by numeric position,
        // so the insert index applies to this list and not to the view. With positions 2, 5 and 9,
        // index 0 gives 2, index 1 gives 5, and index 3 or more gives 10; no rows give 1.
        List<MatchStatusViewModel> sortedMatches;

        lock (_matches)
        {
            sortedMatches = _matches
                .Where(m => m.LiveInfo != null && !ReferenceEquals(m.LiveInfo, droppedDevice))
                .OrderBy(m => GetNumericPosition(m.LiveInfo.RackPosition))
                .ToList();
        }

        if (sortedMatches.Count == 0)
            return 1;

        if (insertIndex <= 0)
        {
            // Insert at beginning
            return GetNumericPosition(sortedMatches[0].LiveInfo.RackPosition);
        }
        else if (insertIndex >= sortedMatches.Count)
        {
            // Insert at end
            var lastPosition = GetNumericPosition(sortedMatches[sortedMatches.Count - 1].LiveInfo.RackPosition);
            return lastPosition + 1;
        }
        else
        {
            // Insert at middle - get position of item at insert index
            return GetNumericPosition(sortedMatches[insertIndex].LiveInfo.RackPosition);
        }
    }

    /// <summary>
    /// Converts a rack position string to numeric.
    /// </summary>
    private static int GetNumericPosition(string rackPosition)
    {
        // Missing or non-numeric positions count as 1, which places them alongside position 1 when
        // sorting and taking the maximum.
        if (string.IsNullOrEmpty(rackPosition))
            return 1;

        var normalized = RackFormatter.NormalizeToTwoDigits(rackPosition);
        return int.TryParse(normalized, out int num) ? num : 1;
    }

    private static bool MouseNotOverChild(IDropInfo dropInfo)
    {
        var visual = dropInfo.VisualTarget;
        if (visual != null)
        {
            var hitItem = visual.InputHitTest(dropInfo.DropPosition);

            if (hitItem != null && hitItem.Equals(visual))
                return true;
        }

        return false;
    }

    internal void UpdateRackLocationNameMap(Dictionary<string, string> sessionFileRackLocationNameMap)
    {
        // Copies the map, unlike the constructor, which keeps the caller's reference. A null map
        // throws from ToDictionary.
        _sessionFileRackLocationNameMap = sessionFileRackLocationNameMap.ToDictionary(c => c.Key, c => c.Value);
        RaisePropertyChanged(nameof(SessionFileRackLocation));
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _disposed turns repeat calls into no-ops. Unsubscribing from the provider's event stops it
    /// from keeping this row reachable.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            _sessionFileDevices.CollectionChanged -= sessionFiles_Changed;
            _liveDevices.CollectionChanged -= liveDevices_Changed;
            _rackLocationNameMapProvider.NamesUpdated -= RackLocationNameMapUpdated;
        }

        _disposed = true;
    }
}
