/*
 * Builds a text key of the form "object-method" from two unsigned numbers, given either directly
 * or read from any of four item types that carry both; for example 12 and 4 give "12-4". All
 * overloads share one formatting delegate, so the key's shape is set in one place.
 */
using System;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    internal sealed class SyncTrackingItemKeyFormatter
    {
        private readonly Func<uint, uint, string> _formatter = (objectNumber, methodNumber) => string.Format("{0}-{1}", objectNumber, methodNumber);

        public string Parse(uint objectNumber, uint methodNumber)
        {
            return _formatter(objectNumber, methodNumber);
        }

        public string Parse(GarsanixBinaryMessageEventArgs item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }

        public string Parse(GarsanixScalarMessageEventArgs item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }

        internal string Parse(SyncTrackingItem item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }

        internal string Parse(ILayerMemberInfo item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }
    }
}
