/*
 * Shares one rack-location name map across the application. Writes go to session info fetched once
 * at construction and then raise NamesUpdated with the dictionary passed in, while lookups and
 * copies are read straight from that session info.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(RackLocationNameMapProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class RackLocationNameMapProvider : IDisposable
    {
        #region Fields
        private readonly IRackLocationSessionInfo _rackLocationSessionInfo;
        #endregion

        #region Events
        public event EventHandler<Dictionary<string, string>> NamesUpdated;
        #endregion

        #region Constructor
        [ImportingConstructor]
        internal RackLocationNameMapProvider(IRackLocationSessionInfoProvider rackLocationSessionInfoProvider)
        {
            _rackLocationSessionInfo = rackLocationSessionInfoProvider.Fetch();
        }
        #endregion

        #region Methods
        public void UpdateNames(Dictionary<string, string> newNames)
        {
            // Null is rejected before the session is touched, so no event fires for it.
            if(newNames == null) { throw new ArgumentNullException("newNames"); }

            _rackLocationSessionInfo.UpdateNameMap(newNames);
            // Raised after the session call returns, so handlers that read back through
            // TryGetRackName or CopyMap run after it; they receive the caller's own dictionary
            // instance.
            NamesUpdated?.Invoke(this, newNames);
        }

        public void SetNames(Dictionary<string, string> newNames)
        {
            if (newNames == null) { throw new ArgumentNullException("newNames"); }

            _rackLocationSessionInfo.SetNames(newNames);
            NamesUpdated?.Invoke(this, newNames);
        }

        public void Dispose()
        {
            // Only drops subscribers; the session info stays in use by later calls.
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
        #endregion
    }
}
