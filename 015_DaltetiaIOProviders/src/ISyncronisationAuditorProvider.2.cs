/*
 * Contract for tracking sync of items on an endpoint and raising progress, done or timeout events.
 */
namespace Daltetia.IO.Providers
{
    using System;
    using System.Collections.Generic;
    using Data;
    using Daltetia.Dbug;

    interface ISyncronisationAuditorProvider
    {
        event EventHandler<SyncProgressChangedEventArgs> ProgressChanged;
        event EventHandler<SynchronizedEventArgs> Synchronized;
        event EventHandler<TimeOutEventArgs> TimedOut;
        /// <summary>
        /// The caller supplies the action that sends the fetch layer request, along with the items
        /// and the timeout period.
        /// </summary>
        void Start(IGarsanixEndpoint connection, IEnumerable<SyncTrackingItem> items, TimeSpan timeoutPeriod, Action SendFetchLayerRequest);
    }
}
