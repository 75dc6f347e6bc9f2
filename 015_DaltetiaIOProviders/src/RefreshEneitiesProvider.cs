using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IRefreshEntitiesProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class RefreshEneitiesProvider
        : IRefreshEntitiesProvider, IDisposable
    {
        public event EventHandler<SynchronizationCompletedEventArgs>
            Completed;

        /// <summary>
        /// All items are assumed to share the first item's device; an empty sequence throws at
        /// First, and a device other than PhysicalGarsanixDevice fails the cast.
        /// </summary>
        public void Fill(IEnumerable<EntityBase> items)
        {
            // Synchronisation times out after 10 seconds; calling Fill again replaces the
            // synchroniser without unhooking the old one.
            _syncroniser = ((PhysicalGarsanixDevice)items.First().Device)
                .CreateSyncroniser(items, new TimeSpan(0, 0, 10));
            _syncroniser.Completed +=
                CompletedMethod;
            _syncroniser.Start();
        }

        private void CompletedMethod(
            object sender,
            SynchronizationCompletedEventArgs e)
        {
            // Re-raised with this provider as sender, so listeners never see the synchroniser
            // itself.
            Completed?.Invoke(this, e);
        }

        public void Dispose()
        {
            if (_syncroniser != null)
            {
                _syncroniser.Completed -= CompletedMethod;
            }
        }

        private IEntitySyncroniser _syncroniser;
    }
}
