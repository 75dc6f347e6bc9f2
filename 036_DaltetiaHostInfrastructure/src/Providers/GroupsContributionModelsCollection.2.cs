/*
 * Keeps one contribution model per input channel, recording which group models currently include
 * that channel. Start subscribes to ChannelAdded and ChannelRemoved on every group the groups
 * provider holds at that moment. An added channel finds or creates its model and adds the sending
 * group to it. A removed channel drops that group, and a model that no longer contributes is
 * removed and disposed. Fetch hands out the same per-channel models, and Dispose disposes
 * whichever models the collection holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(GroupsContributionModelsCollection))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GroupsContributionModelsCollection : IDisposable
    {
        #region Fields
        /// <summary>
        /// Source of the groups whose channel events drive the collection; each entry's Value
        /// raises ChannelAdded and ChannelRemoved.
        /// </summary>
        private readonly GroupsSupervisorProvider _groupsProvider;
        /// <summary>
        /// Not readonly because Start swaps in a new instance; TryGet locks on its SyncRoot while
        /// searching.
        /// </summary>
        private SynchronizedCollection<InputChannelGroupsContributionModel> _models;
        private readonly AttachedDeviceSupervisors _provider;
        private bool _isDisposed;
        private readonly IEventAggregator _eventAggregator;
        #endregion

        #region Constructors
        [ImportingConstructor]
        public GroupsContributionModelsCollection(AttachedDeviceSupervisors provider, GroupsSupervisorProvider groupsProvider, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _models = new SynchronizedCollection<InputChannelGroupsContributionModel>();
            _provider = provider;
            _groupsProvider = groupsProvider;
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the stored model for the channel, or creates one, stores it and returns it; the
        /// lookup and the add are separate steps, each synchronized on its own.
        /// </summary>
        public IInputChannelGroupsContributionModel Fetch(IInputChannel channel)
        {
            if (!TryGet(channel, out var model))
            {
                model = new InputChannelGroupsContributionModel(channel, _eventAggregator);

                _models.Add(model);
            }

            return model;
        }

        public void Start()
        {
            // After this swap, models added earlier through Fetch are no longer found by TryGet or
            // disposed by Dispose.
            _models = new SynchronizedCollection<InputChannelGroupsContributionModel>(); //create new models
            // ToList snapshots the groups, so only groups present at this call get handlers.
            _groupsProvider.Groups.ToList().ForEach(g =>
                {
                    g.Value.ChannelAdded += GroupOnChannelAdded;
                    g.Value.ChannelRemoved += GroupOnChannelRemoved;
                }
            );
        }

        private void GroupOnChannelAdded(object? sender, ChannelAddedEventArgs e)
        {
            if (!TryGet(e.Channel, out var model))
            {
                model = new InputChannelGroupsContributionModel(e.Channel, _eventAggregator);
                _models.Add(model);
            }
            // The sender is cast to GroupModel, so this handler relies on a GroupModel raising the
            // event; the group is added after the model is stored.
            model.Add((GroupModel)sender!);
        }

        private void GroupOnChannelRemoved(object? sender, ChannelRemovedEventArgs e)
        {
            if (!TryGet(e.Channel, out var model))
                return;

            model.Remove((GroupModel)sender!);
            // Once no group is left, the model is removed and disposed, so a later ChannelAdded
            // for the same channel builds a fresh model.
            if (!model.IsContributing)
            {
                _models.Remove(model);
                model.Dispose();
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Disposal walks a snapshot, so models are not disposed while enumerating the
                    // synchronized collection.
                    List<InputChannelGroupsContributionModel> copy = _models.ToList();
        
                    foreach (InputChannelGroupsContributionModel model in copy)
                    {
                        model.Dispose();
                    }

                    _models.Clear();
                }

                _isDisposed = true;
            }
        }

        private bool TryGet(IInputChannel channel, out InputChannelGroupsContributionModel? model)
        {
            // FirstOrDefault enumerates the collection, so the lock keeps concurrent adds and
            // removes out during the search.
            lock (_models.SyncRoot)
            {
                // Because IInputChannel is an interface, == here compares references; an equal but
                // distinct channel object gets its own model.
                model = _models.FirstOrDefault(i => i.Channel == channel);
            }
            return model != null;
        }
        #endregion
    }
}
