/*
 * Keys are built once from the periodic assignments given at construction. The same formatter
 * turns each incoming message into a key. The wrapped endpoint's inbound events are relayed only
 * for keys outside that set, and every outbound call is passed straight through. Dispose detaches
 * the handlers, after which nothing more is relayed.
 */
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// This decorator suppresses all inbound payloads that belong to periodic assignments. This guarantees
    /// only responses to explicit state synchronisation requests are raised as events.
    /// </summary>
    internal sealed class GarsanixEndpointPeriodicFilter : IGarsanixEndpoint, IDisposable
    {
        private readonly IGarsanixEndpoint _inner;
        private readonly HashSet<string> _periodicKeys;
        private bool _isDisposed;
        private readonly SyncTrackingItemKeyFormatter _keyFormatter = new SyncTrackingItemKeyFormatter();

        public GarsanixEndpointPeriodicFilter(IGarsanixEndpoint inner, IEnumerable<IPeriodicAssignment> periodicAssignments)
        {
            _inner = inner ?? throw new ArgumentNullException("inner");
            if (periodicAssignments == null) throw new ArgumentNullException("periodicAssignments");
            // Duplicate object and method pairs collapse into one key, and the set is not changed
            // after this.
            _periodicKeys = new HashSet<string>(periodicAssignments.Select(p => _keyFormatter.Parse(p.ObjectNumber, p.MethodNumber)));
            _inner.ScalarMessageReceived += OnScalarMessageReceived;
            _inner.BlobMessageReceived += OnBlobMessageReceived;
        }

        public event EventHandler<GarsanixScalarMessageEventArgs> ScalarMessageReceived;

        public event EventHandler<GarsanixBinaryMessageEventArgs> BlobMessageReceived;

        private void OnScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
        {
            // The original sender is passed on, so subscribers see the wrapped endpoint as the
            // source.
            if (!_periodicKeys.Contains(_keyFormatter.Parse(e))) ScalarMessageReceived?.Invoke(sender, e);
        }

        private void OnBlobMessageReceived(object sender, GarsanixBinaryMessageEventArgs e)
        {
            if (!_periodicKeys.Contains(_keyFormatter.Parse(e))) BlobMessageReceived?.Invoke(sender, e);
        }

        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value, string tag)
        {
            _inner.SetState(objectId, methodId, methodType, layer, value, tag);
        }

        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value)
        {
            _inner.SetState(objectId, methodId, methodType, layer, value);
        }

        public void SetState(uint objectId, uint methodId, ushort layer, byte[] blob)
        {
            _inner.SetState(objectId, methodId, layer, blob);
        }

        public void FetchState(uint objectId, uint methodId, uint methodType, ushort layer)
        {
            _inner.FetchState(objectId, methodId, methodType, layer);
        }


        public void Plant(ObjectMethodAssignment assignment)
        {
            _inner.Plant(assignment);
        }

        /// <summary>
        /// Assignments planted through this method reach the wrapped endpoint but are not added to
        /// the filter's key set.
        /// </summary>
        public void Plant(IPeriodicAssignment assignment)
        {
            _inner.Plant(assignment);
        }

        /// <summary>
        /// Only the event subscriptions are released; the wrapped endpoint is not disposed, and
        /// repeat calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _inner.ScalarMessageReceived -= OnScalarMessageReceived;
                _inner.BlobMessageReceived -= OnBlobMessageReceived;
                _isDisposed = true;
            }            
        }
    }
}
