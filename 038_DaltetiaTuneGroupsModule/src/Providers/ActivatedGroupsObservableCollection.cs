/*
 * Maintains the ordered list of mixer strips shown for activated groups, one strip per group
 * model, and keeps each group's MixerPosition in step with its index. Start receives the per-group
 * strip dictionary, adds strips for groups already activated and subscribes to each group's
 * activation, deactivation and participation-level events. Those events, and the shell's add-group
 * request, run through Serialised so their handlers run one at a time. Handlers change the
 * collection under _itemsLock, and Sort then reapplies the current order. Each collection change
 * renumbers positions unless _isAddingGroup is set, then forwards the change through
 * CollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Daltetia.Diagnostics;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Groups.Module.ViewModel;

namespace Daltetia.Tune.Groups.Module.Providers;

/// <summary>
/// Non-shared export: each importer gets its own instance with its own collection and
/// subscriptions.
/// </summary>
[Export(typeof(ActivatedGroupsObservableCollection)), PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class ActivatedGroupsObservableCollection : IDisposable
{
    /// <summary>
    /// Lock shared with WPF through EnableCollectionSynchronization, so bindings read the
    /// collection under the same lock that guards every change made here.
    /// </summary>
    private readonly object _itemsLock = new();
    private readonly IEventAggregator _eva;
    private readonly ObservableCollection<MixerStripViewModelBase> _itemsCollection = new();
    /// <summary>
    /// Handlers waiting to run through Serialised; the queue object is also the lock for the queue
    /// itself and for _handlingGroupEvent.
    /// </summary>
    private readonly Queue<Action> _pendingGroupEvents = new();

    /// <summary>
    /// Strip per group, supplied by Start; those strips are reused and never disposed here, whereas
    /// NoMembersMixerStripViewModel strips are created here and disposed when removed.
    /// </summary>
    private Dictionary<GroupModel, GroupMixerStripViewModel> _groupModelDict;
    private Action<GroupModel> _publishRemoveGroup;
    /// <summary>
    /// Order reapplied by Sort after every activation and participation change; none keeps each
    /// group's stored MixerPosition.
    /// </summary>
    private GroupMixerSortOrder _sortOrder = GroupMixerSortOrder.none;
    /// <summary>
    /// While set, UpdateMixerPositionNumbers skips renumbering, so the intermediate moves and
    /// inserts of Sort, AddVm and level changes don't overwrite stored positions.
    /// </summary>
    private bool _isAddingGroup;
    private bool _isDisposed;
    private SubscriptionToken _addNewGroupToken;
    /// <summary>
    /// Raised after the internal handler has renumbered positions, with the same event arguments.
    /// </summary>
    public EventHandler<NotifyCollectionChangedEventArgs> CollectionChanged { get; internal set; }

    private bool
        _handlingGroupEvent; //gets set to true in ItemsCollection_CollectionChanged, meaning that if any new groups are added/removed during handling of that, the event handling will be deferred and executed afterward

    [ImportingConstructor]
    public ActivatedGroupsObservableCollection(IEventAggregator eva)
    {
        _eva = eva;

        SafeGuiInvoker.TryInvoke(() => BindingOperations.EnableCollectionSynchronization(_itemsCollection, _itemsLock), true);

        _itemsCollection.CollectionChanged += ItemsCollection_CollectionChanged;
    }

    /// <summary>
    /// Renumbers positions on every change, and group events arriving meanwhile are only queued by
    /// Serialised. Only the outermost call clears the flag; if events were queued, it posts an
    /// empty Serialised call to the dispatcher, which enqueues a no-op and drains the queue in
    /// order.
    /// </summary>
    private void ItemsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        bool outerEvent;
        lock (_pendingGroupEvents)
        {
            outerEvent = !_handlingGroupEvent;
            _handlingGroupEvent = true;
        }

        try
        {
            UpdateMixerPositionNumbers();
        }
        finally
        {
            if (outerEvent) //only re-open event queue handling from the outer ItemsCollection_CollectionChanged handler (to avoid dequeue being reopen on events that happened as part of event handling)
            {
                bool pendingEvents;
                lock (_pendingGroupEvents)
                {
                    _handlingGroupEvent = false;
                    pendingEvents = _pendingGroupEvents.Count > 0;
                }

                if (pendingEvents)
                {
                    Application.Current?.Dispatcher.BeginInvoke(() => Serialised(() => { }));
                }
            }
        }
        
        CollectionChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Enqueues the handler and returns if another handler or a collection-change callback is
    /// running, leaving the work to that runner. Otherwise it drains the queue, running each
    /// handler outside the lock so handlers can enqueue more; those run in arrival order within the
    /// same loop. The finally block reopens the queue even when a handler throws, and handlers
    /// still queued then wait for the next call.
    /// </summary>
    private void Serialised(Action handler)
    {
        lock (_pendingGroupEvents)
        {
            _pendingGroupEvents.Enqueue(handler);
            if (_handlingGroupEvent) return;
            _handlingGroupEvent = true;
        }

        try
        {
            while (true)
            {
                Action h;
                lock (_pendingGroupEvents)
                {
                    if (_pendingGroupEvents.Count == 0) return;
                    h = _pendingGroupEvents.Dequeue();
                }

                h();
            }
        }
        finally
        {
            lock (_pendingGroupEvents)
            {
                _handlingGroupEvent = false;
            }
        }
    }

    /// <summary>
    /// Reorders the collection in place with Move so bound views keep their items. For any order
    /// except none, it then writes each index into the strip's MixerPosition.
    /// </summary>
    internal void Sort(GroupMixerSortOrder order)
    {
        _sortOrder = order;
        lock (_itemsLock)
        {
            _isAddingGroup = true;
            var items = _itemsCollection.ToList();
            IEnumerable<MixerStripViewModelBase> list = null;

            switch (order)
            {
                case GroupMixerSortOrder.abcAsc:
                    list = items.OrderBy(i => i.Name);
                    break;
                case GroupMixerSortOrder.abcDsc:
                    list = items.OrderByDescending(i => i.Name);
                    break;
                case GroupMixerSortOrder.numAsc:
                    list = items.OrderBy(i => i.GroupNumber);
                    break;
                case GroupMixerSortOrder.numDsc:
                    list = items.OrderByDescending(i => i.GroupNumber);
                    break;
                case GroupMixerSortOrder.none:
                    // Strips whose position is -1 are left out here and appended by the loop
                    // below.
                    list = items.Where(i => i.Subject.MixerPosition != -1).OrderBy(i => i.Subject.MixerPosition);
                    break;
                default:
                    throw new InvalidOperationException("Unknown group sort order");
            }

            var sortedList = list?.ToList();
            // Only logs the mismatch; sorting still continues.
            if (sortedList.Count != _itemsCollection.Count)
            {
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = "Group items count mismatch",
                    Details =
                        $"Group items count has changed during sort. There are {sortedList.Count} in the sorted list and {_itemsCollection.Count} in the group mixer"
                });
            }

            for (var i = 0; i < sortedList?.Count; i++)
            {
                // Moves each sorted strip to index i, and earlier indices are already final: [C,
                // A, B] by name gives i=0 moving A from 1 to 0 to make [A, C, B], then i=1 moving
                // B from 2 to 1 to make [A, B, C].
                var currentIndex = _itemsCollection.IndexOf(sortedList[i]);
                if (currentIndex != i)
                {
                    _itemsCollection.Move(currentIndex, i);
                }

                if (_sortOrder != GroupMixerSortOrder.none)
                {
                    _itemsCollection[i].Subject.MixerPosition = i;
                }
            }

            // Strips from the snapshot whose subject still has position -1 are moved to the end;
            // under order none, A(0), B(-1), C(1) ends as [A, C, B].
            var noMembers = items.Where(i => i.Subject.MixerPosition == -1).ToList();
            foreach (var item in noMembers)
            {

                if (_itemsCollection.Contains(item))
                {
                    // Removes every strip for the same subject, disposing non-group strips other
                    // than the one being re-added, so the subject ends with a single strip.
                    var allInstances = _itemsCollection.Where(i => i.Subject == item.Subject).ToList();
                    if (allInstances.Count(i => i.Subject == item.Subject) > 1)
                    {
                        _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                        {
                            Title = "Group items count mismatch",
                            Details =
                                $"There are more than one {item.Name} in the group mixer after performing a clear and sort."
                        });
                    }

                    allInstances.ForEach(i =>
                    {
                        _itemsCollection.Remove(i);
                        if (i is not GroupMixerStripViewModel && i != item)
                            i.DisposeOf();
                    });
                }

                // Re-added at the end; under a named order its position becomes the last index.
                _itemsCollection.Add(item);
                if (_sortOrder != GroupMixerSortOrder.none)
                {
                    item.Subject.MixerPosition = _itemsCollection.Count - 1;
                }

            }
            _isAddingGroup = false;
        }
    }

    /// <summary>
    /// Removes every strip for the deactivated group and ignores senders that are not a GroupModel.
    /// No Sort follows, so the collection-change handler renumbers the remaining positions.
    /// </summary>
    private void Group_Deactivated(object sender, EventArgs e)
    {
        if (sender is GroupModel group)
        {
            lock (_itemsLock)
            {
                var toRemove = _itemsCollection.Where(i => i.Subject == group).ToList();
                toRemove.ForEach(i =>
                {
                    _itemsCollection.Remove(i);
                    if (i is not GroupMixerStripViewModel)
                        i.DisposeOf();
                });
            }
        }
    }

    /// <summary>
    /// Adds the group's strip, then reapplies the current order, since AddVm appends at the end.
    /// </summary>
    private void Group_Activated(object sender, EventArgs e)
    {
        AddVm((GroupModel)sender);
        Sort(_sortOrder);
    }

    /// <summary>
    /// Replaces whatever strips the group has with one strip matching its participation level: a
    /// new NoMembersMixerStripViewModel for None, or the group's shared strip from the dictionary
    /// for Full or Partial. The dictionary indexer throws KeyNotFoundException for a group not
    /// passed to Start. Any other level value leaves the collection unchanged.
    /// </summary>
    private void AddVm(GroupModel group)
    {
        lock (_itemsLock)
        {
            _isAddingGroup = true;
            var matching = _itemsCollection.Count(i => i.Subject == group);
            if (matching > 1)
            {
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = "Group items count mismatch",
                    Details = $"There are more than one ({matching}) {group.Name} in the group mixer"
                });
            }

            switch (group.ParticipationLevel)
            {
                case GroupParticipationLevel.None:
                {
                    // Remove any existing view models for this group
                    var existingGroupVM = _itemsCollection.Where(i => i.Subject == group).ToList();
                    existingGroupVM.ForEach(i =>
                    {
                        _itemsCollection.Remove(i);
                        if (i is not GroupMixerStripViewModel)
                            i.DisposeOf();
                    });
                    _itemsCollection.Add(new NoMembersMixerStripViewModel(group, _publishRemoveGroup));
                    break;
                }
                case GroupParticipationLevel.Full or GroupParticipationLevel.Partial:
                {
                    // Remove any existing view models for this group
                    var existingNoMembersVM = _itemsCollection.Where(i => i.Subject == group).ToList();
                    existingNoMembersVM.ForEach(i =>
                    {
                        _itemsCollection.Remove(i);
                        if (i is not GroupMixerStripViewModel)
                            i.DisposeOf();
                    });
                    _itemsCollection.Add(_groupModelDict[group]);
                    break;
                }
            }

            _isAddingGroup = false;
        }
    }

    /// <summary>
    /// Swaps the group's strip for one matching the new level, at the position of its first strip,
    /// so it keeps its place before Sort runs. A group without a strip changes nothing, and neither
    /// does None for a deactivated group.
    /// </summary>
    private void Key_ParticipationLevelChanged(object sender, GroupParticipationLevelChangedEventArgs e)
    {
        GroupModel group = (GroupModel)sender;
        lock (_itemsLock)
        {
            var target = _itemsCollection.FirstOrDefault(i => i.Subject == group);
            if (target != null)
            {
                var matching = _itemsCollection.Count(i => i.Subject == group);
                if (matching > 1)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = "Group items count mismatch",
                        Details = $"There are more than one ({matching}) {group.Name} in the group mixer while Participation level is supposed to be \"{e.NewLevel}\""
                    });
                }

                var index = _itemsCollection.IndexOf(target);
                switch (e.NewLevel)
                {
                    case GroupParticipationLevel.None:
                    {
                        if (group.IsActivated)
                        {
                            _isAddingGroup = true;
                            // Inserting before removing keeps the new strip at the old index;
                            // Remove then takes the old strip, which is now at index + 1.
                            _itemsCollection.Insert(index, new NoMembersMixerStripViewModel(group, _publishRemoveGroup));
                            _itemsCollection.Remove(target);
      
                            if (matching > 1)
                            {
                                // Remove all other instances
                                var needsToRemove = _itemsCollection.Where(i => i.Subject == group).Skip(1).ToList();
                                foreach (var grp in needsToRemove)
                                {
                                    _itemsCollection.Remove(grp);
                                    if (grp is not GroupMixerStripViewModel)
                                        grp.DisposeOf();
                                }

                            }
                            _isAddingGroup = false;
                        }

                        break;
                    }
                    case GroupParticipationLevel.Full or GroupParticipationLevel.Partial:
                    {
                        // Already showing the shared strip once, so there is nothing to swap.
                        if (target is GroupMixerStripViewModel && matching == 1) break;
                        _isAddingGroup = true;
                        var existingNoMembersVM = _itemsCollection.Where(i => i.Subject == target.Subject).ToList();
                        existingNoMembersVM.ForEach(i =>
                        {
                            _itemsCollection.Remove(i);
                            if (i is not GroupMixerStripViewModel)
                                i.DisposeOf();
                        });
                        // Removals can leave fewer items than index, so Min clamps it: index 3,
                        // with two strips removed from four items, gives Min(3, 2) = 2, an append.
                        _itemsCollection.Insert(System.Math.Min(index, _itemsCollection.Count), _groupModelDict[group]);
                        _isAddingGroup = false;
                        break;
                    }
                }
            }
        }
        Sort(_sortOrder);
    }

    /// <summary>
    /// Must run before group events are expected. It stores the dictionary and the remove callback,
    /// which goes to each NoMembers strip, adds strips for groups already activated and routes each
    /// group's events through Serialised.
    /// </summary>
    internal void Start(Dictionary<GroupModel, GroupMixerStripViewModel> items,
        Action<GroupModel> publishRemoveGroup)
    {
        _groupModelDict = items;
        _publishRemoveGroup = publishRemoveGroup;
        foreach (var key in items.Keys)
        {
            if (key.IsActivated)
            {
                AddVm(key);
            }

            key.Activated += Serialised_Activated;
            key.Deactivated += Serialised_Deactivated;
            key.ParticipationLevelChanged += Serialised_ParticipationLevelChanged;
        }

        // The shell's add-group request activates the lowest-numbered inactive group; its strip is
        // then added by Group_Activated. The handler is a closure, so it is held strongly and
        // unsubscribed in Dispose.
        _addNewGroupToken = _eva.GetEvent<AddNewGroupRequestEvent>().Subscribe(() => Serialised(() =>
        {
            var next = _groupModelDict.Keys.Where(g => !g.IsActivated).OrderBy(g => g.GroupNumber).FirstOrDefault();
            if (next != null) next.IsActivated = true;
        }), keepSubscriberReferenceAlive: true);

        Sort(_sortOrder);
    }

    /// <summary>
    /// Named wrapper methods, so Dispose can unsubscribe them.
    /// </summary>
    private void Serialised_Activated(object s, EventArgs e) => Serialised(() => Group_Activated(s, e));
    private void Serialised_Deactivated(object s, EventArgs e) => Serialised(() => Group_Deactivated(s, e));
    private void Serialised_ParticipationLevelChanged(object s, GroupParticipationLevelChangedEventArgs e) => Serialised(() => Key_ParticipationLevelChanged(s, e));

    /// <summary>
    /// Sets each strip's MixerPosition to its index, writing only values that differ.
    /// </summary>
    private void UpdateMixerPositionNumbers()
    {
        if (_isAddingGroup) return;

        lock (_itemsLock)
        {
            for (var i = 0; i < _itemsCollection.Count; i++)
            {
                if (_itemsCollection[i].Subject.MixerPosition != i)
                    _itemsCollection[i].Subject.MixerPosition = i;
            }
        }
    }

    /// <summary>
    /// NoGroups when no strip is shown, otherwise Ready.
    /// </summary>
    internal MixerState GetMixerState()
    {
        lock (_itemsLock)
        {
            return !_itemsCollection.Any() ? MixerState.NoGroups : MixerState.Ready;
        }
    }

    /// <summary>
    /// Returns the live collection, not a copy; it is changed under _itemsLock.
    /// </summary>
    internal ObservableCollection<MixerStripViewModelBase> GetObservableCollection()
    {
        return _itemsCollection;
    }

    /// <summary>
    /// Detaches from the collection, the add-group event and every group's events. It also works
    /// when Start never ran, because _groupModelDict is then null. Strips are not disposed here.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                _itemsCollection.CollectionChanged -= ItemsCollection_CollectionChanged;
                if (_addNewGroupToken != null) _eva.GetEvent<AddNewGroupRequestEvent>().Unsubscribe(_addNewGroupToken);
                foreach (var key in _groupModelDict?.Keys ?? Enumerable.Empty<GroupModel>())
                {
                    key.Activated -= Serialised_Activated;
                    key.Deactivated -= Serialised_Deactivated;
                    key.ParticipationLevelChanged -= Serialised_ParticipationLevelChanged;
                }
            }

            _isDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
