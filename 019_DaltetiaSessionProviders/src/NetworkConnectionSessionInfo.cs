/*
 * Holds the session's red list of network numbers in memory and reports each change through a
 * callback supplied by the provider. Add and Remove build a new array and replace the held one
 * only when the result differs from it element by element, in order.
 */
using System;
using System.Linq.Expressions;
using System.Linq;

namespace Daltetia.Session.Providers
{
    internal sealed class NetworkConnectionSessionInfo : INetworkConnectionSessionInfo
    {
        private readonly Action<NetworkConnectionSessionInfo> _altered;

        uint[] _networkRedList = new uint[0];


        internal NetworkConnectionSessionInfo(NetworkConnectionSessionInfoLiteDb initialValues, Action<NetworkConnectionSessionInfo> altered)
        {
            _altered = altered;
            // A null document or a null array starts the list empty.
            _networkRedList = initialValues?.NetworkRedList ?? new uint[0];
        }


        public uint[] GetNetworkRedList()
        {
            // Returns a copy so callers cannot change the held array.
            lock (_networkRedList)
                return _networkRedList.ToArray();
        }

        public void AddNetworksToRedList(uint[] addList)
        {
            lock (_networkRedList)
            {
                // Union keeps the existing values first and appends the new distinct ones. For
                // example, [3, 5] plus [5, 7] gives [3, 5, 7], which counts as a change.
                var newList = _networkRedList.Union(addList).ToArray();
                var changed = !_networkRedList.SequenceEqual(newList);

                if (changed)
                {
                    _networkRedList = newList;
                    _altered(this);
                }
            }
        }


        public void RemoveNetworksFromRedList(uint[] removeList)
        {
            lock (_networkRedList)
            {
                // Except also drops duplicates, so removing nothing from [3, 3] yields [3], which
                // counts as a change.
                var newList = _networkRedList.Except(removeList).ToArray();
                var changed = !_networkRedList.SequenceEqual(newList);

                if (changed)
                {
                    _networkRedList = newList;
                    _altered(this);
                }
            }
        }
    }
}
