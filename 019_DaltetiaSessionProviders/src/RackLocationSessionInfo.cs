/*
 * Maps rack location strings to display names, trimming keys and new values and stripping their
 * null characters. UpdateNameMap merges entries and SetNames replaces the whole map. Both report
 * the change through the altered callback, which receives this object so its owner can take a
 * snapshot with CopyMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Session.Providers
{
    sealed class RackLocationSessionInfo : IRackLocationSessionInfo
    {
        readonly Action<RackLocationSessionInfo> _altered;
        readonly Dictionary<string, string> _rackLocationNameMap = new Dictionary<string, string>();

        public bool MapName(string rackLocation, out string name)
        {
            // The lookup key is sanitized first, so " A1\0" finds the entry stored under "A1".
            return _rackLocationNameMap.TryGetValue(NameSanitizer(rackLocation), out name);
        }

        public void UpdateNameMap(IReadOnlyDictionary<string, string> updates)
        {
            bool changed = false;
            foreach (var kvp in updates)
            {
                var key = NameSanitizer(kvp.Key);
                if (_rackLocationNameMap.TryGetValue(key, out var existing))
                {
                    if (existing != kvp.Value)
                    {
                        _rackLocationNameMap[key] = NameSanitizer(kvp.Value);
                        changed = true;
                    }
                }
                else
                {
                    _rackLocationNameMap[key] = NameSanitizer(kvp.Value);
                    changed = true;
                }
            }
            // The callback fires at most once per call, and only if an entry was added or changed;
            // an empty updates dictionary raises nothing.
            if (changed)
            {
                _altered(this);
            }

        }

        static string NameSanitizer(string name)
        {
            // Null input returns null. Trimming runs before null characters are removed: "  Rack
            // 1\0" becomes "Rack 1", but in "Rack 1 \0" the trailing \0 stops the trim, leaving
            // "Rack 1 ".
            return name?.Trim()?.Replace("\0", "");
        }

        internal Dictionary<string, string> CopyMap()
        {
            // Returns a new dictionary, so a queued snapshot does not share the live map.
            return _rackLocationNameMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        IReadOnlyDictionary<string, string> IRackLocationSessionInfo.CopyMap()
        {
            return CopyMap();
        }

        /// <summary>
        /// Unlike UpdateNameMap, this stores keys and values unsanitized and always fires the
        /// callback, even when an empty dictionary just clears the map.
        /// </summary>
        public void SetNames(IReadOnlyDictionary<string, string> updates)
        {
            _rackLocationNameMap.Clear();
            foreach (var kvp in updates)
                _rackLocationNameMap[kvp.Key] = kvp.Value;
            _altered(this);
        }

        internal RackLocationSessionInfo(RackLocationSessionInfoLiteDb initialValues, Action<RackLocationSessionInfo> altered)
        {
            // Copies the stored dictionary, so edits never touch the record passed in; this
            // replaces the empty map from the field initializer.
            _rackLocationNameMap = new Dictionary<string, string>(initialValues.RackLocationNameMap);
            _altered = altered;
        }
    }
}
