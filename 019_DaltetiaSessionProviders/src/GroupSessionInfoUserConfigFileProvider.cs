/*
 * Keeps each group's layout (position, name, visibility, color) editable in memory and writes it
 * back to the Grouping setting once edits pause. Fetch wraps each stored item in a
 * GroupSessionInfo, passes Altered in as its callback, and caches the resulting list. Altered
 * restarts a one-shot 700 ms timer, so a burst of edits produces a single CommitChanges.
 * CommitChanges copies the in-memory values onto the stored items by group number and then saves.
 * Dispose runs one more commit directly before it releases the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Daltetia.Session.Providers.Properties;


namespace Daltetia.Session.Providers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupSessionInfoUserConfigFileProvider : IGroupSessionInfoProvider, IDisposable
    {
        /// <summary>
        /// Built on the first Fetch call. These same instances are the source that CommitChanges
        /// copies from.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<GroupSessionInfo> _sessionItems;
        readonly object _syncRoot;
        readonly System.Threading.Timer _commitChangesTimer;
        readonly Base64SettingsValueProvider<Settings, AllGroupSessionInfo> _provider;

        public GroupSessionInfoUserConfigFileProvider()
        {
            _syncRoot = new object();
            // The timer is created stopped. Only Altered starts it.
            _commitChangesTimer = new System.Threading.Timer(CommitChanges, null, Timeout.Infinite, Timeout.Infinite);
            _provider = new Base64SettingsValueProvider<Settings, AllGroupSessionInfo>(
                Settings.Default,
                (p) => p.Grouping,
                (t, v) => t.Grouping = v,
                () => MakeDefault());
        }

        #region IGroupSessionInfoProvider interface

        public event Action SessionDataApplied;

        public IEnumerable<IGroupSessionInfo> Fetch()
        {
            // Only the first call builds the list; later calls return the same cached wrappers.
            return _sessionItems ?? (_sessionItems = _provider.Value.Items
                .Select(i => new GroupSessionInfo(i, () => Altered()))
                .ToList()
                .AsReadOnly());
        }

        #endregion

        void Altered()
        {
            lock (_syncRoot)
            {
                // Due time 700 ms with no period, so the timer fires once. Each call restarts the
                // countdown: edits at 0 ms and 500 ms give a single commit at about 1200 ms.
                _commitChangesTimer.Change(700, Timeout.Infinite);
            }
        }

        AllGroupSessionInfo MakeDefault()
        {
            var factory = new DefaultGroupColorsFactory();
            List<DefaultGroupColorsFactory.Defaults> defaults = factory.Fetch();

            var info = new AllGroupSessionInfo
            {
                Items = Enumerable.Range(1, 12)
                .Select(g => new GroupSessionInfoConfigItemLiteDb
                {
                    Number = g,
                    X = 20,
                    Y = g * 50,
                    Name = $"Group {g}",
                    Color = defaults.ElementAt(g - 1).Color,
                    IsVisible = false
                })
                .ToList()
            };

            return info;
        }

        void CommitChanges(object state)
        {
            try
            {
                // An inner join on Number, so stored items and session items without a partner are
                // left untouched.
                var c = _provider.Value.Items.Join(
                        _sessionItems,
                        d => d.Number,
                        s => s.Number,
                        (d, s) => new { dest = d, source = s }).ToList();

                c.ForEach(r =>
                {
                    r.dest.X = r.source.X;
                    r.dest.Y = r.source.Y;
                    r.dest.Name = r.source.Name;
                    r.dest.IsVisible = r.source.IsVisible;
                    r.dest.Color = r.source.Color;
                });

                _provider.Save();

                lock (_syncRoot)
                {
                    _commitChangesTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch (Exception)
            {
            };
        }

        #region IDispose implementation

        /// <summary>
        /// Makes any second call to Dispose a no-op.
        /// </summary>
        bool disposedValue = false;

        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cancels the pending countdown and commits directly, so edits still waiting
                    // out the delay are saved before the timer is disposed.
                    _commitChangesTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    CommitChanges(null);
                    _commitChangesTimer.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
