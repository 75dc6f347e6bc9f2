/*
 * Aggregates, for one input channel, the groups that currently contribute to it. Gain and delay
 * are the sums of the contributors' values, mute is true when any contributor is muted, and each
 * contributor's frequency responses feed SummedResponses and every externally attached summed
 * collection. GroupsContributionModelsCollection calls Add and Remove as the channel joins or
 * leaves groups. Contributor change events recompute the totals through SafeGuiInvoker. _padLock
 * guards the contributor list, the attached list and the event backing fields. Subscriber
 * callbacks mostly run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class InputChannelGroupsContributionModel
        : IDisposable,
          IInputChannelGroupsContributionModel
    {
        /// <summary>
        /// Holds each group at most once; Add ignores duplicates.
        /// </summary>
        private readonly List<IGroupContributor> _contributors;
        /// <summary>
        /// External summed collections that also receive every contributor's responses. Each
        /// appears at most once.
        /// </summary>
        private readonly List<SummedFrequencyResponseCollection> _attached;
        private readonly object _padLock;
        private double _delay;
        private bool _disposed;
        private double _gain;
        private bool _isMuted;
        public InputChannelGroupsContributionModel(IInputChannel channel, IEventAggregator eventAggregator)
        {
            _padLock = new object();
            _contributors = new List<IGroupContributor>();
            _attached = new List<SummedFrequencyResponseCollection>();
            Channel = channel;
            SummedResponses = new SummedFrequencyResponseCollection($"input.channel.group.eq.sum.response {channel.ChannelNo} {channel.Device}", eventAggregator);
        }
        /// <summary>
        /// Add and remove take _padLock so concurrent subscribers don't overwrite each other's
        /// handler list. Raising reads the backing delegate without the lock.
        /// </summary>
        public event EventHandler Contributing
        {
            add
            {
                lock (_padLock)
                {
                    _contributing += value;
                }
            }
            remove
            {
                lock (_padLock)
                {
                    _contributing -= value;
                }
            }
        }
        public event EventHandler<GroupDelayChangedEventArgs> DelayChanged
        {
            add
            {
                lock (_padLock)
                {
                    _delayChanged += value;
                }
            }
            remove
            {
                lock (_padLock)
                {
                    _delayChanged -= value;
                }
            }
        }
        public event EventHandler<GroupGainChangedEventArgs> GainChanged
        {
            add
            {
                lock (_padLock)
                {
                    _gainChanged += value;
                }
            }
            remove
            {
                lock (_padLock)
                {
                    _gainChanged -= value;
                }
            }
        }
        public event EventHandler<GroupMuteChangedEventArgs> MuteChanged
        {
            add
            {
                lock (_padLock)
                {
                    _muteChanged += value;
                }
            }
            remove
            {
                lock (_padLock)
                {
                    _muteChanged -= value;
                }
            }
        }
        public event EventHandler Withdrawn
        {
            add
            {
                lock (_padLock)
                {
                    _withdrawn += value;
                }
            }
            remove
            {
                lock (_padLock)
                {
                    _withdrawn -= value;
                }
            }
        }
        public IInputChannel Channel { get; }
        public double DelayTime
        {
            get => _delay;
            set
            {
                // Exact double comparison. Only a real change stores the value and raises
                // DelayChanged, and Gain below works the same way.
                if (_delay == value)
                {
                    return;
                }
                _delay = value;
                _delayChanged?.Invoke(this, new GroupDelayChangedEventArgs(_delay));
            }
        }
        public double Gain
        {
            get { return _gain; }
            set
            {
                if (_gain == value)
                {
                    return;
                }
                _gain = value;
                _gainChanged?.Invoke(this, new GroupGainChangedEventArgs(_gain));
            }
        }
        public bool IsContributing { get; private set; }
        public bool IsMuted
        {
            get { return _isMuted; }
            // Private, so only the any-contributor-muted recomputations change it, and it raises
            // only on an actual change.
            private set
            {
                if (_isMuted == value)
                {
                    return;
                }
                _isMuted = value;
                _muteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_isMuted));
            }
        }
        public SummedFrequencyResponseCollection SummedResponses { get; }
        internal bool IsDisposed => _disposed;
        /// <summary>
        /// The collection is recorded under the lock, but contributors are subscribed from a
        /// snapshot outside it. Attaching twice is a no-op.
        /// </summary>
        public void Attach(SummedFrequencyResponseCollection responses)
        {
            if (responses == null)
            {
                return;
            }

            List<IGroupContributor> contributors;

            lock (_padLock)
            {
                if (_attached.Contains(responses))
                {
                    return;
                }
                _attached.Add(responses);
                contributors = _contributors.ToList();
            }

            contributors.ForEach((i) => Subscribe(responses, i));
        }
        /// <summary>
        /// Unsubscribing happens only if the collection was attached; otherwise it returns early.
        /// </summary>
        public void Detach(SummedFrequencyResponseCollection responses)
        {
            if (responses == null)
            {
                return;
            }

            List<IGroupContributor> contributors;

            lock (_padLock)
            {
                if (!_attached.Remove(responses))
                {
                    return;
                }
                contributors = _contributors.ToList();
            }
            contributors.ForEach((i) => Unsubscribe(responses, i));
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A group already present causes an early return, so no handler is subscribed twice.
        /// </summary>
        internal void Add(IGroupContributor group)
        {
            lock (_padLock)
            {
                if (_contributors.Contains(group))
                {
                    return;
                }
                _contributors.Add(group);
            }

            IsContributing = true;
            group.GainChanged += Group_GainChanged;
            group.DelayChanged += Group_DelayChanged;
            group.MuteChanged += Group_MuteChanged;

            // Totals are updated incrementally. With Gain 2.0 and a group gain of -3.0, Gain
            // becomes -1.0 and GainChanged fires with -1.0.
            DelayTime += group.DelayTime;
            Gain += group.Gain;

            lock (_padLock)
            {
                IsMuted = _contributors.Any(i => i.IsMuted);
            }

            // Raised with the current state even when IsMuted did not change, so listeners get the
            // mute state after every Add.
            _muteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_isMuted));

            // SummedResponses always subscribes the group's responses. Attached collections go
            // through Subscribe, which skips null or empty responses.
            SafeGuiInvoker.TryInvoke(() => SummedResponses.Subscribe(group.FrequencyResponses), true);
            SafeGuiInvoker.TryInvoke(() => AttachedResponses().ForEach((i) => Subscribe(i, group)), true);

            // Raised on every successful Add, not only the first one.
            _contributing?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Reverses Add. A group that was never added returns at once.
        /// </summary>
        internal void Remove(IGroupContributor group)
        {
            lock (_padLock)
            {
                if (!_contributors.Contains(group))
                {
                    return;
                }

                if (!_contributors.Remove(group))
                {
                    throw new InvalidOperationException();
                }

                // Withdrawn fires only when the last contributor leaves, and it fires while
                // _padLock is held.
                if (!_contributors.Any())
                {
                    IsContributing = false;
                    _withdrawn?.Invoke(this, EventArgs.Empty);
                }
            }

            group.GainChanged -= Group_GainChanged;
            group.DelayChanged -= Group_DelayChanged;
            group.MuteChanged -= Group_MuteChanged;

            SummedResponses.Unsubscribe(group.FrequencyResponses);
            AttachedResponses().ForEach((i) => Unsubscribe(i, group));

            // Subtracting reverses the Add. With Gain -1.0 and a removed group gain of -3.0, Gain
            // returns to 2.0.
            Gain -= group.Gain;
            DelayTime -= group.DelayTime;

            lock (_padLock)
            {
                IsMuted = _contributors.Any(i => i.IsMuted);
            }

            _muteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_isMuted));
        }
        /// <summary>
        /// Returns a copy, so callers iterate outside the lock while Attach or Detach may change
        /// the list.
        /// </summary>
        private List<SummedFrequencyResponseCollection> AttachedResponses()
        {
            lock (_padLock)
            {
                return _attached.ToList();
            }
        }

        /// <summary>
        /// Groups with null or empty responses are never subscribed to attached collections, and
        /// Unsubscribe skips them the same way.
        /// </summary>
        private static void Subscribe(SummedFrequencyResponseCollection responses, IGroupContributor group)
        {
            if ((group.FrequencyResponses == null) || (!group.FrequencyResponses.Any()))
            {
                return;
            }
            responses.Subscribe(group.FrequencyResponses);
        }

        private static void Unsubscribe(SummedFrequencyResponseCollection responses, IGroupContributor group)
        {
            if ((group.FrequencyResponses == null) || (!group.FrequencyResponses.Any()))
            {
                return;
            }
            responses.Unsubscribe(group.FrequencyResponses);
        }

        /// <summary>
        /// Unhooks every contributor's change events and responses and forgets attached
        /// collections. Contributors, sums and SummedResponses themselves are left in place.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var item in _contributors)
                    {
                        item.GainChanged -= Group_GainChanged;
                        item.DelayChanged -= Group_DelayChanged;
                        item.MuteChanged -= Group_MuteChanged;
                        SummedResponses.Unsubscribe(item.FrequencyResponses);
                        AttachedResponses().ForEach((i) => Unsubscribe(i, item));
                    }
                    lock (_padLock)
                    {
                        _attached.Clear();
                    }
                }
                _disposed = true;
            }
        }
        /// <summary>
        /// Recomputes the full sum from all contributors instead of using the event value, so
        /// totals match the current contributors. The setter's DelayChanged is raised while
        /// _padLock is held.
        /// </summary>
        private void Group_DelayChanged(object sender, GroupDelayChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                lock (_padLock)
                {
                    DelayTime = _contributors.Sum(i => i.DelayTime);
                }
            }, true);
        }
        private void Group_GainChanged(object sender, GroupGainChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                lock (_padLock)
                {
                    Gain = _contributors.Sum(i => i.Gain);
                }
            }, true);
        }

        /// <summary>
        /// Mute is recomputed as any-muted over all contributors, on the GUI invoker, under the
        /// lock.
        /// </summary>
        private void Group_MuteChanged(object sender, GroupMuteChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                lock (_padLock)
                {
                    IsMuted = _contributors.Any(i => i.IsMuted);
                }
            }, true);
        }

        /// <summary>
        /// Backing delegates for the public events; they are raised directly from within this
        /// class.
        /// </summary>
        private event EventHandler _contributing;
        private event EventHandler<GroupDelayChangedEventArgs> _delayChanged;
        private event EventHandler<GroupGainChangedEventArgs> _gainChanged;
        private event EventHandler<GroupMuteChangedEventArgs> _muteChanged;
        private event EventHandler _withdrawn;
    }
}
