/*
 * Exposes the session's rack-location-to-name map as a single shared MEF part. The session info is
 * fetched once at construction. Both update methods write through to it and then raise
 * NamesUpdated with the caller's dictionary instance. Lookups and copies are forwarded directly.
 */
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(RackLocationNameMapProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class RackLocationNameMapProvider : IDisposable
    {
        private readonly IRackLocationSessionInfo _rackLocationSessionInfo;

        public event EventHandler<Dictionary<string, string>> NamesUpdated;

        [ImportingConstructor]
        internal RackLocationNameMapProvider(IRackLocationSessionInfoProvider rackLocationSessionInfoProvider)
        {
            // Fetch is called only here, so the provider keeps this session info instance for its
            // whole lifetime.
            _rackLocationSessionInfo = rackLocationSessionInfoProvider.Fetch();
        }

        /// <summary>
        /// The null check runs before the session info is touched. Handlers run only after the
        /// update and receive the same dictionary the caller passed.
        /// </summary>
        public void UpdateNames(Dictionary<string, string> newNames)
        {
            if (newNames == null) throw new ArgumentNullException(nameof(newNames));
            _rackLocationSessionInfo.UpdateNameMap(newNames);
            NamesUpdated?.Invoke(this, newNames);
        }

        public void SetNames(Dictionary<string, string> newNames)
        {
            if (newNames == null) throw new ArgumentNullException(nameof(newNames));
            _rackLocationSessionInfo.SetNames(newNames);
            NamesUpdated?.Invoke(this, newNames);
        }

        public void Dispose()
        {
            // Clearing the event drops all handlers. Later updates still change the session info
            // but notify no one.
            NamesUpdated = null;
        }

        public bool TryGetRackName(string rackLocation, out string name)
        {
            return _rackLocationSessionInfo.MapName(rackLocation, out name);
        }

        public IReadOnlyDictionary<string, string> CopyMap()
        {
            return _rackLocationSessionInfo.CopyMap();
        }
    }
}
