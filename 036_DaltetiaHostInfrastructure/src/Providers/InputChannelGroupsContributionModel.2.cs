/*
 * Keeps one input channel's combined view of the channel groups that currently include it. It sums
 * their gain and delay, treats the channel as muted if any group is muted, and merges their
 * frequency responses into one summed collection. Add and Remove attach or detach a group's change
 * events and adjust the totals, and the group event handlers then recompute the totals from the
 * whole contributor list. Contributing is raised after each successful Add, and Withdrawn when
 * Remove empties the list. Access to the list and event subscription both go through _padLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;
using Daltetia.Tune.Charting.Providers;
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class InputChannelGroupsContributionModel : IDisposable, IInputChannelGroupsContributionModel
    {
        /// <summary>
        /// Groups contributing to this channel. Add refuses duplicates, so each group counts once
        /// in the sums.
        /// </summary>
        readonly List<GroupModel> _contributors;
        /// <summary>
        /// One lock shared by the contributor list and the event accessors. The handlers call
        /// property setters while holding it, so change subscribers run under this lock.
        /// </summary>
        readonly object _padLock;
        double _delay;
        bool _disposed;
        double _gain;
        bool _isMuted;

        public InputChannelGroupsContributionModel(IInputChannel channel,  IEventAggregator eventAggregator)
        {
            _padLock = new object();
            _contributors = new List<GroupModel>();
            Channel = channel;
            SummedResponses = new SummedFrequencyResponseCollection(
                name: string.Format("input.channel.group.eq.sum.response {0} {1}", channel.ChannelNo, channel.Device),
                eventAggregator: eventAggregator
                );
        }

        public event EventHandler Contributing
        {
            // The accessors lock only while subscriptions change. Raising an event reads the
            // backing delegate without the lock.
            add { lock (_padLock) _contributing += value; }
            remove { lock (_padLock) _contributing -= value; }
        }

        public event EventHandler<GroupDelayChangedEventArgs> DelayChanged
        {
            add { lock (_padLock) _delayChanged += value; }
            remove { lock (_padLock) _delayChanged -= value; }
        }

        public event EventHandler<GroupGainChangedEventArgs> GainChanged
        {
            add { lock (_padLock) _gainChanged += value; }
            remove { lock (_padLock) _gainChanged -= value; }
        }

        public event EventHandler<GroupMuteChangedEventArgs> MuteChanged
        {
            add { lock (_padLock) _muteChanged += value; }
            remove { lock (_padLock) _muteChanged -= value; }
        }

        public event EventHandler Withdrawn
        {
            add { lock (_padLock) _withdrawn += value; }
            remove { lock (_padLock) _withdrawn -= value; }
        }

        public IInputChannel Channel { get; }

        public double DelayTime
        {
            get => _delay;
            set
            {
                // Exact comparison, so DelayChanged fires only on a real change and setting the
                // same value raises nothing.
                if (_delay != value)
                {
                    _delay = value;
                    _delayChanged?.Invoke(this, new GroupDelayChangedEventArgs(_delay));
                }
            }
        }

        public double Gain
        {
            get => _gain;
            set
            {
                if (_gain != value)
                {
                    _gain = value;
                    _gainChanged?.Invoke(this, new GroupGainChangedEventArgs(_gain));
                }
            }
        }

        /// <summary>
        /// Becomes true on each Add and false only when Remove leaves no contributors.
        /// </summary>
        public bool IsContributing { get; private set; }

        public bool IsMuted
        {
            get => _isMuted;
            // Private because the mute state is always derived from the contributors rather than
            // set from outside.
            private set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    _muteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_isMuted));
                }
            }
        }

        public SummedFrequencyResponseCollection SummedResponses { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Add(GroupModel group)
        {
            lock (_padLock)
            {
                // A group already present is ignored, so its gain and delay are not added twice
                // and its events are not handled twice.
                if (_contributors.Contains(group)) return;
                _contributors.Add(group);
            }

            IsContributing = true;

            group.GainChanged += Group_GainChanged;
            group.DelayChanged += Group_DelayChanged;
            group.MuteChanged += Group_MuteChanged;

            // Totals change incrementally here. For example, groups with gain 2 and 3 give Gain 5,
            // and adding one with gain -1 gives 4.
            DelayTime += group.DelayTime;
            Gain      += group.Gain;

            lock (_padLock) IsMuted = _contributors.Any(i => i.IsMuted);
            // The setter above raises MuteChanged only when the value flips, but this raise always
            // runs. Listeners therefore get one notification when the state is unchanged and two
            // when it flips.
            _muteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_isMuted));

            SafeGuiInvoker.TryInvoke(() => SummedResponses.Subscribe(group.FrequencyResponses), true);

            _contributing?.Invoke(this, EventArgs.Empty);
        }

        internal void Remove(GroupModel group)
        {
            lock (_padLock)
            {
                // Unknown groups return here, so the throw below is reached only if removal fails
                // for a group that Contains just found.
                if (!_contributors.Contains(group)) return;
                if (!_contributors.Remove(group)) throw new InvalidOperationException();
                if (!_contributors.Any())
                {
                    IsContributing = false;
                    // Raised inside the lock and before the totals are reduced, so handlers still
                    // see the old Gain, DelayTime and IsMuted.
                    _withdrawn?.Invoke(this, EventArgs.Empty);
                }
            }

            group.GainChanged -= Group_GainChanged;
            group.DelayChanged -= Group_DelayChanged;
            group.MuteChanged -= Group_MuteChanged;

            SummedResponses.Unsubscribe(group.FrequencyResponses);

            // Subtracts the group's current values. For example, Gain 5 from groups 2 and 3 drops
            // to 2 when the gain-3 group leaves.
            Gain      -= group.Gain;
            DelayTime -= group.DelayTime;

            lock (_padLock) IsMuted = _contributors.Any(i => i.IsMuted);
            _muteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_isMuted));
        }

        void Dispose(bool disposing)
        {
            // Calls after the first one do nothing.
            if (_disposed) return;
            if (disposing)
            {
                // Detaches from every contributor and its responses. The list itself is kept, and
                // outside subscribers to this model's events are not removed.
                foreach (var value in _contributors)
                {
                    value.GainChanged -= Group_GainChanged;
                    value.DelayChanged -= Group_DelayChanged;
                    value.MuteChanged -= Group_MuteChanged;
                    SummedResponses.Unsubscribe(value.FrequencyResponses);
                }
            }

            _disposed = true;
        }

        void Group_DelayChanged(object sender, GroupDelayChangedEventArgs e)
        {
            // Ignores the event arguments and recomputes the sum over all contributors, so the
            // total matches the list whichever group changed.
            SafeGuiInvoker.TryInvoke(() =>
                {
                    lock (_padLock)
                        DelayTime = _contributors.Sum(i => i.DelayTime);
                }, true
            );
        }

        void Group_GainChanged(object sender, GroupGainChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
                {
                    lock (_padLock)
                        Gain = _contributors.Sum(i => i.Gain);
                }, true
            );
        }

        void Group_MuteChanged(object sender, GroupMuteChangedEventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
                {
                    // Muted when any contributor is muted. For example, two groups with only one
                    // muted give true.
                    lock (_padLock)
                        IsMuted = _contributors.Any(i => i.IsMuted);
                }, true
            );
        }

        /// <summary>
        /// Backing delegates for the public events. They are null until someone subscribes, hence
        /// the null-conditional invokes.
        /// </summary>
        event EventHandler _contributing;
        event EventHandler<GroupDelayChangedEventArgs> _delayChanged;
        event EventHandler<GroupGainChangedEventArgs> _gainChanged;
        event EventHandler<GroupMuteChangedEventArgs> _muteChanged;
        event EventHandler _withdrawn;
    }
}
