/*
 * Shared registry holding one InputChannelGroupsContributionModel per input channel. Start
 * subscribes to every group that GroupsSupervisorProvider currently holds, and each group's
 * ChannelAdded and ChannelRemoved events then add that group as a contributor to the channel's
 * model or remove it. Fetch creates a model the first time a channel is asked for. Dispose
 * disposes every tracked model.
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
    public sealed class GroupsContributionModelsCollection
        : IDisposable
    {
        private readonly GroupsSupervisorProvider _groupsProvider;
        /// <summary>
        /// Channel lookups also lock its SyncRoot, so a lookup and the add that follows it run as
        /// one step.
        /// </summary>
        private readonly SynchronizedCollection<InputChannelGroupsContributionModel> _models;
        private readonly AttachedDeviceSupervisors _provider;
        private bool _isDisposed;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public GroupsContributionModelsCollection(AttachedDeviceSupervisors provider, GroupsSupervisorProvider groupsProvider, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _models = new SynchronizedCollection<InputChannelGroupsContributionModel>();
            _provider = provider;
            _groupsProvider = groupsProvider;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IInputChannelGroupsContributionModel Fetch(IInputChannel channel)
        {
            return FetchModel(channel);
        }

        public void Start()
        {
            // Only groups present when Start runs are subscribed; the list is copied before
            // iterating.
            _groupsProvider.Groups.ToList().ForEach((g) => { g.Value.ChannelAdded += ChannelAdded; g.Value.ChannelRemoved += ChannelRemoved; });
        }

        private void ChannelAdded(object sender, ChannelAddedEventArgs e)
        {
            // The sender must be an IGroupContributor, otherwise the cast throws.
            AddContribution((IGroupContributor)sender, e.Channel);
        }

        private void ChannelRemoved(object sender, ChannelRemovedEventArgs e)
        {
            RemoveContribution((IGroupContributor)sender, e.Channel);
        }

        internal void AddContribution(IGroupContributor group, IInputChannel channel)
        {
            FetchModel(channel).Add(group);
        }

        internal void RemoveContribution(IGroupContributor group, IInputChannel channel)
        {
            InputChannelGroupsContributionModel model;
            // Removal never creates a model; an unknown channel is ignored.
            if (!TryGet(channel, out model))
            {
                return;
            }
            model.Remove(group);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Models are disposed from a copy and the collection is cleared only
                    // afterwards.
                    var trackedItems = _models.ToList();

                    foreach (var model in trackedItems)
                    {
                        model.Dispose();
                    }

                    _models.Clear();
                }

                _isDisposed = true;
            }
        }

        private InputChannelGroupsContributionModel FetchModel(IInputChannel channel)
        {
            // TryGet takes the same lock again, which a monitor allows on the same thread. This
            // way two callers can't both create a model for one channel.
            lock (_models.SyncRoot)
            {
                InputChannelGroupsContributionModel model;

                if (!TryGet(channel, out model))
                {
                    model = new InputChannelGroupsContributionModel(channel, _eventAggregator);
                    _models.Add(model);
                }

                return model;
            }
        }

        private bool TryGet(IInputChannel channel, out InputChannelGroupsContributionModel model)
        {
            lock (_models.SyncRoot)
            {
                // The == here compares interface references, so channels match only when they are
                // the same object.
                model = _models.FirstOrDefault(i => i.Channel == channel);
            }

            return model != null;
        }
    }
}
