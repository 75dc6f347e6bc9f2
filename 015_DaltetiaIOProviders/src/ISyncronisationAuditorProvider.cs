/*
 * Declares an auditor started with an endpoint, tracking items, a timeout and a fetch-layer
 * callback, reporting through progress, synchronized and timed-out events.
 */
namespace Daltetia.IO.Providers
{
    using System;
    using System.Collections.Generic;

    internal interface ISyncronisationAuditorProvider
    {
        event EventHandler<SyncProgressChangedEventArgs> ProgressChanged;

        event EventHandler<SynchronizedEventArgs> Synchronized;

        event EventHandler<TimeOutEventArgs> TimedOut;

        void Start(
            IGarsanixEndpoint connection,
            IEnumerable<SyncTrackingItem> items,
            TimeSpan timeoutPeriod,
            Action SendFetchLayerRequest);
    }
}
