/*
 * Holds two unsigned numbers and a list of tick values that is created on first use. Equality and
 * hashing use only the two numbers, so items with the same pair match in sets, dictionaries and
 * list searches whatever ticks they hold.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.IO.Providers
{
    [DebuggerDisplay("Object: {_objectNumber}, MethodNumber: {_methodNumber}")]
    internal sealed class SyncTrackingItem
    {
        private readonly uint _objectNumber;
        private readonly uint _methodNumber;
        private List<long> _receivedTimes;

        public uint ObjectNumber { get { return _objectNumber; } }
        public uint MethodNumber { get { return _methodNumber; } }
        /// <summary>
        /// Before any tick is added this returns a fresh empty list, so callers never get null.
        /// </summary>
        public IEnumerable<long> ReceivedTimes { get { return _receivedTimes ?? new List<long>(); } }

        public void AddRecievedTime(Int64 tick)
        {
            if (_receivedTimes == null) _receivedTimes = new List<Int64>();

            _receivedTimes.Add(tick);
        }

        public SyncTrackingItem(uint objectNumber, uint methodNumber)
        {
            _objectNumber = objectNumber;
            _methodNumber = methodNumber;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (GetType() != obj.GetType()) return false;

            var item = (SyncTrackingItem)obj;

            return (ObjectNumber == item.ObjectNumber &&
                    MethodNumber == item.MethodNumber);
        }

        public override int GetHashCode()
        {
            var hash = 13;

            // For MethodNumber 2 and ObjectNumber 3 this gives 13*7+2=93, and the next line gives
            // 93*7+3=654.
            hash = (hash * 7) + MethodNumber.GetHashCode();
            hash = (hash * 7) + ObjectNumber.GetHashCode();

            return hash;
        }
    }
}
