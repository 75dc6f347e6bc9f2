namespace Daltetia.IO.Providers {
    using Daltetia.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Suppress events for periodic assigments.  Because they are RESPONSES to helpers, they must not return as events :(  Wasting network, also stupid-ifies the helper block's work.
    /// </summary>
    /// <seealso cref="Daltetia.Data.IGarsanixEndpoint"/>
    /// <remarks>For polled assignments, for which a response can be recieved (say from a Get or a Poll) alf the event made to the helper block as responses!</remarks>
    internal sealed class GarsanixEndpointPeriodicFilter
        : IGarsanixEndpoint {
        /// <summary>
        /// The inner endpoint
        /// </summary>
        private readonly IGarsanixEndpoint _inner;

        /// <summary>
        /// The periodic routing keys
        /// </summary>
        private readonly HashSet<string> _periodicKeys;

        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The synchronization tracking item key formatter
        /// </summary>
        private readonly SyncTrackingItemKeyFormatter _keyFormatter = new SyncTrackingItemKeyFormatter();

        /// <summary>
        /// Initializes a new instance of the <see cref="GarsanixEndpointPeriodicFilter"/> class.
        /// </summary>
        /// <param name="inner">The inner.</param>
        /// <param name="periodicAssignments">The periodic assignments.</param>
        /// <exception cref="System.ArgumentNullException">
        /// inner
        /// or
        /// periodicAssignments
        /// </exception>
        public GarsanixEndpointPeriodicFilter(IGarsanixEndpoint inner, IEnumerable<IPeriodicAssignment> periodicAssignments) {
            // A null inner endpoint is rejected before anything subscribes to it, so a half-built
            // filter never holds handlers on an endpoint.
            this._inner = inner ?? throw new ArgumentNullException("inner");
            if (periodicAssignments == null) {
                throw new ArgumentNullException("periodicAssignments");
            }

            // Keys are built once, here, from object and method numbers only, so every layer and
            // every message of a periodic object/method pair is suppressed. Duplicate assignments
            // collapse into one key.
            _periodicKeys = new HashSet<string>(periodicAssignments.Select(p => _keyFormatter.Parse(p.ObjectNumber, p.MethodNumber)));
            // Subscribing in the constructor means messages start flowing through the filter as
            // soon as it exists. Dispose is the only place the subscriptions are removed.
            this._inner.ScalarMessageReceived += OnScalarMessageReceived;
            this._inner.BlobMessageReceived += OnBlobMessageReceived;
        }

        /// <summary>
        /// The scalar message receiver
        /// </summary>
        public event EventHandler<GarsanixScalarMessageEventArgs> ScalarMessageReceived;

        /// <summary>
        /// The blob message receiver
        /// </summary>
        public event EventHandler<GarsanixBinaryMessageEventArgs> BlobMessageReceived;

        /// <summary>
        /// Called when [scalar message received] [the specified sender].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GarsanixScalarMessageEventArgs"/> instance containing the event data.</param>
        private void OnScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e) {
            // A message passes only when its object/method key matches no periodic assignment.
            // With no periodic assignments, every message passes.
            if (!_periodicKeys.Contains(_keyFormatter.Parse(e))) {
                // The original sender is kept, so subscribers see the inner endpoint as the source
                // rather than this filter.
                ScalarMessageReceived?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Called when [blob message received].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GarsanixBinaryMessageEventArgs"/> instance containing the event data.</param>
        private void OnBlobMessageReceived(object sender, GarsanixBinaryMessageEventArgs e) {
            // Blob messages use the same key rule as scalar messages. A periodic pair is hidden
            // whichever way the device answers.
            if (!_periodicKeys.Contains(_keyFormatter.Parse(e))) {
                BlobMessageReceived?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Sets the state of a scalar value with tag
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="methodId">The method id.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="value">The value.</param>
        /// <param name="tag">The tag.</param>
        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value, string tag)
            => _inner.SetState(objectId, methodId, methodType, layer, value, tag);

        /// <summary>
        /// Sets the specified scalar state
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="methodId">The method id.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="value">The value.</param>
        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value)
            => _inner.SetState(objectId, methodId, methodType, layer, value);

        /// <summary>
        /// Sets the state of a blob state
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="methodId">The method id.</param>
        /// <param name="layer">The layer.</param>
        /// <param name="blob">The BLOB.</param>
        public void SetState(uint objectId, uint methodId, ushort layer, byte[] blob)
            => _inner.SetState(objectId, methodId, layer, blob);

        /// <summary>
        /// Fetches the specified object id.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        /// <param name="methodId">The method id.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="layer">The layer.</param>
        public void FetchState(uint objectId, uint methodId, uint methodType, ushort layer)
            => _inner.FetchState(objectId, methodId, methodType, layer);

        /// <summary>
        /// Plants the specified assignment.
        /// </summary>
        /// <param name="assignment">The assignment.</param>
        public void Plant(ObjectMethodAssignment assignment)
            => _inner.Plant(assignment);

        /// <summary>
        /// Plants the specified assignment.
        /// </summary>
        /// <param name="assignment">The assignment.</param>
        public void Plant(IPeriodicAssignment assignment)
            => _inner.Plant(assignment);

        /// <summary>
        /// Performs operations required to "unplug" a session from this endpoint (context)
        /// </summary>
        public void Dispose() {
            // The flag makes Dispose idempotent, so a second call cannot unsubscribe twice. The
            // inner endpoint itself is not disposed here, because it stays owned by whoever passed
            // it in.
            if (!_isDisposed) {
                _inner.ScalarMessageReceived -= OnScalarMessageReceived;
                _inner.BlobMessageReceived -= OnBlobMessageReceived;
                _isDisposed = true;
            }
        }
    }
}
