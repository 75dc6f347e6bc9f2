/*
 * Keeps an observable list of mixer strips in step with a set of group models, one strip per
 * activated group, and keeps the strip order and each group's MixerPosition in agreement. Start
 * receives the group-to-strip map, adds strips for groups that are already activated, subscribes
 * to each group's Activated, Deactivated and ParticipationLevelChanged events, and then sorts.
 * Each change runs under one lock that is also registered with WPF binding. This lets the
 * collection be changed off the UI thread. Every collection change renumbers positions unless
 * _isAddingGroup is set, and is then forwarded through CollectionChanged. Start must run before
 * any group event arrives, because the handlers read the map it stores.
 */
#region Using Directives

using Prism.Events;

using Daltetia.Host.Infrastructure;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Groups.Module.ViewModel;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
#endregion

namespace Daltetia.Tune.Groups.Module.Providers
{
    /// <summary>
    /// NonShared creation means each import gets its own instance, with its own list and its own
    /// subscriptions.
    /// </summary>
    [Export(typeof(ActivatedGroupsObservableCollection)), PartCreationPolicy(CreationPolicy.NonShared)]
    //Manages the list of active MixerStripViewModelBase items based on changes to the Group model.
    internal sealed class ActivatedGroupsObservableCollection : IDisposable
    {
        #region Private Fields

        private readonly IEventAggregator _eva;
        /// <summary>
        /// Set by Start and read without a null check by AddVm and the Active branch; the strips in
        /// this map are reused and never disposed here, unlike the placeholder strips built for
        /// other levels.
        /// </summary>
        private Dictionary<GroupModel, GroupMixerStripViewModel> _groupModelDict;
        /// <summary>
        /// Guards every read and write of _itemsCollection; Monitor locks are re-entrant, so
        /// UpdateMixerPositionNumbers can take it again from inside a change made under it.
        /// </summary>
        private readonly object _itemsLock = new();
        private readonly ObservableCollection<MixerStripViewModelBase> _itemsCollection = [];
        /// <summary>
        /// Passed into each NoMembers and Immobilized strip built here.
        /// </summary>
        private Action<GroupModel> _publishRemoveGroup = null;
        private GroupMixerSortOrder _sortOrder;
        /// <summary>
        /// While true, collection changes do not rewrite MixerPosition, so a batch of moves,
        /// removes and adds is not renumbered halfway through.
        /// </summary>
        private bool _isAddingGroup = false;
        private bool _isDisposed;

        #endregion

        #region Ctor

        [ImportingConstructor]
        public ActivatedGroupsObservableCollection(IEventAggregator eva)
        {
            _eva = eva;
            // Runs the WPF registration through the GUI invoker and waits for it, so the lock is
            // registered before the change handler is attached and before any item is added.
            SafeGuiInvoker.TryInvoke(() => BindingOperations.EnableCollectionSynchronization(_itemsCollection, _itemsLock), waitForExecution: true);
            _itemsCollection.CollectionChanged += ItemsCollection_CollectionChanged;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Renumbers first, so listeners of CollectionChanged see positions that match the new
        /// order, except while a batch has renumbering turned off.
        /// </summary>
        private void ItemsCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateMixerPositionNumbers();
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Stores the order for later re-sorts, then rearranges the existing strips in place with
        /// Move rather than rebuilding, so bound views receive move notifications.
        /// </summary>
        internal void Sort(GroupMixerSortOrder order)
        {
            _sortOrder = order;

            lock (_itemsLock)
            {
                // Renumbering is turned off for the whole sort, so the positions written below are
                // not overwritten by the Move notifications.
                _isAddingGroup = true;

                List<MixerStripViewModelBase> unsorted = [.. _itemsCollection];

                IOrderedEnumerable<MixerStripViewModelBase>? sorted = order switch
                {
                    GroupMixerSortOrder.abcAsc => unsorted.OrderBy(i => i.Name),
                    GroupMixerSortOrder.abcDsc => unsorted.OrderByDescending(i => i.Name),
                    GroupMixerSortOrder.numAsc => unsorted.OrderBy(i => i.GroupNumber),
                    GroupMixerSortOrder.numDsc => unsorted.OrderByDescending(i => i.GroupNumber),
                    GroupMixerSortOrder.none => unsorted.Where(i => i.Subject.MixerPosition != -1).OrderBy(i => i.Subject.MixerPosition),
                    _ => throw new InvalidOperationException("Unknown group sort order"),
                };

                List<MixerStripViewModelBase>? sortedList = sorted?.ToList();

                if (sortedList.Count != _itemsCollection.Count)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = "Group items count mismatch",
                        Details = string.Format("Group items count has changed during sort. There are {0} in the sorted list and {1} in the group mixer",
                        sortedList.Count, _itemsCollection.Count),
                    });
                }

                // Reorder items
                for (int i = 0; i < sortedList?.Count; i++)
                {
                    // Looks up each item's current index and moves it to slot i. Example: for
                    // abcAsc on [Bass, Alto], Alto is found at 1 and moved to 0, and the positions
                    // become Alto 0, Bass 1.
                    int newPosition = _itemsCollection.IndexOf(sortedList[i]);

                    if (newPosition != i)
                        _itemsCollection.Move(newPosition, i);

                    if (_sortOrder != GroupMixerSortOrder.none) _itemsCollection[i].Subject.MixerPosition = i;
                }

                // Built after the loop, so with the other orders it only holds items the loop has
                // not given a position; with none, it holds the strips left out above.
                List<MixerStripViewModelBase> groupsWithoutPositionSelected = [.. unsorted.Where(i => i.Subject.MixerPosition == -1)];

                // Append items with no Position selected
                foreach (MixerStripViewModelBase item in groupsWithoutPositionSelected)
                {
                    if (_itemsCollection.Contains(item))
                    {
                        // Takes every strip of the same group, so duplicates are removed together
                        // with the item itself; the item is then added once at the end.
                        List<MixerStripViewModelBase>? clones = [.. _itemsCollection.Where(i => i.Subject == item.Subject)];
                        if (clones.Where(i => i.Subject == item.Subject).Count() > 1)
                        {
                            _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                            {
                                Title = "Group items count mismatch",
                                Details = "There are more than one " + item.Name + " in the group mixer after performing a clear and sort.",
                            });
                        }

                        clones.ForEach(i =>
                        {
                            _itemsCollection.Remove(i);
                            // The item itself and the reusable map strips are kept alive; only
                            // other placeholder strips are disposed.
                            if (i is not GroupMixerStripViewModel && i != item) i.DisposeOf();
                        });
                    }

                    _itemsCollection.Add(item);

                    // With none, an appended strip keeps -1, because renumbering is still off at
                    // this point.
                    if (_sortOrder != GroupMixerSortOrder.none) item.Subject.MixerPosition = _itemsCollection.Count - 1;
                }

                _isAddingGroup = false;
            }
        }

        /// <summary>
        /// Removes every strip of the deactivated group and disposes the ones that are not map
        /// strips. Renumbering is not turned off, so each removal renumbers the rest.
        /// </summary>
        private void Group_Deactivated(object? sender, EventArgs e)
        {
            if (sender is GroupModel group)
            {
                lock (_itemsLock)
                {
                    _itemsCollection.Where(i => i.Subject == group).ToList().ForEach(i =>
                    {
                        _itemsCollection.Remove(i);
                        if (i is not GroupMixerStripViewModel) i.DisposeOf();
                    });
                }
            }
        }

        private void Group_Activated(object? sender, EventArgs e)
        {
            // The new strip is appended at the end, and the re-sort then moves it to its place
            // under the current order.
            AddVm((GroupModel)sender);
            Sort(_sortOrder);
        }

        /// <summary>
        /// Replaces any existing strips for the group with one strip that fits its participation
        /// level, appended at the end. Levels not listed add nothing.
        /// </summary>
        private void AddVm(GroupModel group)
        {
            lock (_itemsLock)
            {
                _isAddingGroup = true;

                // More than one strip for a group is only reported here; the removal in each case
                // below clears all of them anyway.
                int itemsCount = _itemsCollection.Count(i => i.Subject == group);
                if (itemsCount > 1)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = "Group items count mismatch",
                        Details = string.Format("There are more than one ({0}) {1} in the group mixer", itemsCount, group.Name),
                    });
                }

                switch (group.ParticipationLevel)
                {
                    case GroupParticipationLevel.NoMembers:
                        _itemsCollection.Where(i => i.Subject == group).ToList().ForEach(i =>
                        {
                            _itemsCollection.Remove(i);
                            if (i is not GroupMixerStripViewModel) i.DisposeOf();
                        });
                        _itemsCollection.Add(new NoMembersMixerStripViewModel(group, _publishRemoveGroup));
                        break;
                    case GroupParticipationLevel.HideFaders:
                    case GroupParticipationLevel.Active:
                        _itemsCollection.Where(i => i.Subject == group).ToList().ForEach(i =>
                        {
                            _itemsCollection.Remove(i);
                            if (i is not GroupMixerStripViewModel) i.DisposeOf();
                        });
                        // Active and HideFaders use the shared strip from the map, so the same
                        // instance comes back each time the group returns.
                        _itemsCollection.Add(_groupModelDict[group]);
                        break;
                    case GroupParticipationLevel.Immobilized:
                        _itemsCollection.Where(i => i.Subject == group).ToList().ForEach(i =>
                        {
                            _itemsCollection.Remove(i);
                            if (i is not GroupMixerStripViewModel) i.DisposeOf();
                        });
                        _itemsCollection.Add(new ImobilizedMixerStripViewModel(group, _publishRemoveGroup));
                        break;
                    default: break;
                }

                _isAddingGroup = false;
            }
        }

        /// <summary>
        /// Swaps the group's strip for one that fits the new level. The NoMembers and Immobilized
        /// cases keep the old slot by inserting at its index before removing it. A group with no
        /// strip is ignored here but is still re-sorted.
        /// </summary>
        private void Key_ParticipationLevelChanged(object? sender, GroupParticipationLevelChangedEventArgs e)
        {
            GroupModel group = (GroupModel)sender;

            lock (_itemsLock)
            {
                MixerStripViewModelBase? target = _itemsCollection.FirstOrDefault(i => i.Subject == group);

                if (target is not null)
                {
                    int itemsCount = _itemsCollection.Count(i => i.Subject == group);
                    if (itemsCount > 1)
                    {
                        _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                        {
                            Title = "Group items count mismatch",
                            Details = string.Format("There are more than one ({0}) {1} in the group mixer while Participation level is supposed to be \"{2}\"", itemsCount, group.Name, e.NewLevel),
                        });
                    }

                    // Index of the first strip for the group. Inserting there pushes the old strip
                    // and any later duplicates one place to the right.
                    int index = _itemsCollection.IndexOf(target);

                    switch (e.NewLevel)
                    {
                        case GroupParticipationLevel.NoMembers:
                            // Only an activated group gets a NoMembers strip here.
                            if (group.IsActivated)
                            {
                                _itemsCollection.Insert(index, new NoMembersMixerStripViewModel(group, _publishRemoveGroup));
                                _itemsCollection.Remove(target);
                                if (itemsCount > 1)
                                {
                                    // The new strip sits at the old first index, so it is the
                                    // first match. Skip(1) keeps it and removes the rest.
                                    List<MixerStripViewModelBase>? cloneExcludesFirst = [.. _itemsCollection.Where(i => i.Subject == group).Skip(1)];
                                    foreach (MixerStripViewModelBase i in cloneExcludesFirst)
                                    {
                                        _itemsCollection.Remove(i);
                                        if (i is not GroupMixerStripViewModel) i.DisposeOf();
                                    }
                                }
                            }
                            break;

                        case GroupParticipationLevel.HideFaders:
                        case GroupParticipationLevel.Active:
                            // Unlike the other cases, this one removes all strips and appends the
                            // map strip at the end, so the trailing Sort decides its final place.
                            _isAddingGroup = true;
                            _itemsCollection.Where(i => i.Subject == target.Subject).ToList().ForEach(i =>
                            {
                                _itemsCollection.Remove(i);
                                if (i is not GroupMixerStripViewModel) i.DisposeOf();
                            });
                            _itemsCollection.Add(_groupModelDict[group]);
                            _isAddingGroup = false;
                            break;

                        case GroupParticipationLevel.Immobilized:
                            _itemsCollection.Insert(index, new ImobilizedMixerStripViewModel(group, _publishRemoveGroup));
                            _itemsCollection.Remove(target);
                            if (target is not GroupMixerStripViewModel) target.DisposeOf();
                            if (itemsCount > 1)
                            {
                                List<MixerStripViewModelBase>? cloneExcludesFirst = [.. _itemsCollection.Where(i => i.Subject == group).Skip(1)];
                                foreach (MixerStripViewModelBase i in cloneExcludesFirst)
                                {
                                    _itemsCollection.Remove(i);
                                    if (i is not GroupMixerStripViewModel) i.DisposeOf();
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            // Sorts outside the lock above; Sort takes the lock again on its own.
            Sort(_sortOrder);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The map must hold every group that can raise an event, because AddVm and the level
        /// handler index it directly.
        /// </summary>
        internal void Start(Dictionary<GroupModel, GroupMixerStripViewModel> items, Action<GroupModel> publishRemoveGroup)
        {
            _groupModelDict = items;
            _publishRemoveGroup = publishRemoveGroup;

            foreach (var key in items.Keys)
            {
                if (key.IsActivated) AddVm(key);

                // Every group is subscribed, not only activated ones, so a later activation still
                // adds its strip.
                key.Activated += Group_Activated;
                key.Deactivated += Group_Deactivated;
                key.ParticipationLevelChanged += Key_ParticipationLevelChanged;
            }

            // One sort after all strips are added puts the initial list in the stored order.
            Sort(_sortOrder);
        }

        /// <summary>
        /// Writes each strip's index into its group's MixerPosition. Example: [C, A, B] gives C 0,
        /// A 1, B 2.
        /// </summary>
        private void UpdateMixerPositionNumbers()
        {
            if (_isAddingGroup) return;

            lock (_itemsLock)
            {
                for (int i = 0; i < _itemsCollection.Count; i++)
                {
                    _itemsCollection[i].Subject.MixerPosition = i;
                }
            }
        }

        internal MixerState GetMixerState()
        {
            lock (_itemsLock)
            {
                // The lock is held only for the emptiness check; Ready is returned after it is
                // released.
                if (!_itemsCollection.Any())
                    return MixerState.NoGroups;
            }

            return MixerState.Ready;
        }

        /// <summary>
        /// Returns the live collection itself. Binding reads are synchronized through the lock
        /// registered in the constructor.
        /// </summary>
        internal ObservableCollection<MixerStripViewModelBase> GetObservableCollection()
        {
            return _itemsCollection;
        }

        #endregion

        #region Dispose Pattern

        /// <summary>
        /// Only detaches handlers from the collection and the groups; strips in the list are not
        /// disposed. The flag makes later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _itemsCollection.CollectionChanged -= ItemsCollection_CollectionChanged;

                    if (_groupModelDict is not null)
                    {
                        foreach (var key in _groupModelDict.Keys)
                        {
                            key.Activated -= Group_Activated;
                            key.Deactivated -= Group_Deactivated;
                            key.ParticipationLevelChanged -= Key_ParticipationLevelChanged;
                        }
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

        #endregion

        #region Public Events

        /// <summary>
        /// A delegate property rather than an event, so assigning it replaces any handler already
        /// set. It is raised after the positions are renumbered.
        /// </summary>
        public EventHandler<NotifyCollectionChangedEventArgs>? CollectionChanged { get; internal set; }
        #endregion
    }
}
