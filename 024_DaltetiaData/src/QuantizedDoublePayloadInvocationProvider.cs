using System;
using System.Collections.Generic;
using Daltetia.Data.Properties;

namespace Daltetia.Data
{
    /// <summary>
    /// Maps a raw payload to the table entry with the same or nearest GarsanixValue and reports that
    /// entry's double value.
    /// </summary>
    internal sealed class QuantizedDoublePayloadInvocationProvider : IDoublePayloadInvocationProvider
    {
        private IReadOnlyList<IQuantisedItem> QuantisedItems;

        /// <summary>
        /// the ObjectNumber used if building a quantized double list dynamically
        /// </summary>
        internal int QuantizedKey { get; set; }


        /// <summary>
        /// Must be called before Parse; Parse reads this list without a null check.
        /// </summary>
        public void Init(IReadOnlyList<IQuantisedItem> quantisedItems)
        {
            QuantisedItems = quantisedItems;
        }

        /// <summary>
        /// The callback gets the GarsanixValue actually matched, not the incoming payload, unless the
        /// match is exact. When no callback is set the entry is still searched for, so an empty
        /// table still throws.
        /// </summary>
        public void Parse(GarsanixScalarMessageEventArgs eventArgs, DoubleValueArrivedDelegate ReceiveConvertedValue)
        {
            IQuantisedItem lowerEntry = null;
            IQuantisedItem upperEntry = null;
            var payload = eventArgs.Payload;

            foreach (var q in QuantisedItems)
            {
                var entryBaseValue = q.GarsanixValue;
                // Strictly below the payload, so an exact match is never taken as the lower
                // neighbour.
                if (entryBaseValue < payload && (null == lowerEntry || (lowerEntry.GarsanixValue < entryBaseValue)))
                {
                    // A lower value that is also the closest to our desired value - there may be a more optimal match so don't break
                    lowerEntry = q;
                }

                // An exact match wins at once, even if neighbours were already recorded.
                if (entryBaseValue == payload)
                {
                    // An exact match in the quantizing list - no extra maths required
                    ReceiveConvertedValue?.Invoke(eventArgs.Payload, ((IQuantisedDoubleValue)q).Value);
                    return;
                }

                if (entryBaseValue > payload && (null == upperEntry || upperEntry.GarsanixValue > entryBaseValue))
                {
                    // An upper value that is  also the closest to our desired value - there may be a more optimal match so don't break
                    upperEntry = q;
                }

                // Doing this to optimise if we find upper and lower early on then don't need to check anymore
                if (null != upperEntry && null != lowerEntry) { break; }
            }

            var haveUpper = null != upperEntry;
            var haveLower = null != lowerEntry;

            // Lower entries are strictly below and upper entries strictly above the payload, so
            // the two can only be the same object if one item was recorded on both sides.
            if (haveUpper && haveLower && !ReferenceEquals(upperEntry, lowerEntry))
            {

                // Our value is between two others in our quantized dictionary
                // Want to decide which is closer

                var upperDiff = upperEntry.GarsanixValue - eventArgs.Payload;
                var lowerDiff = eventArgs.Payload - lowerEntry.GarsanixValue;
                // Equal distances go to the lower entry. For example, entries 10 and 20 with
                // payload 15 report 10.
                if (upperDiff < lowerDiff)
                {
                    ReceiveConvertedValue?.Invoke(upperEntry.GarsanixValue, ((IQuantisedDoubleValue)upperEntry).Value);
                }
                else
                {
                    ReceiveConvertedValue?.Invoke(lowerEntry.GarsanixValue, ((IQuantisedDoubleValue)lowerEntry).Value);
                }
            }
            else if (haveUpper)
            {
                ReceiveConvertedValue?.Invoke(upperEntry.GarsanixValue, ((IQuantisedDoubleValue)upperEntry).Value);
            }
            else if (haveLower)
            {
                ReceiveConvertedValue?.Invoke(lowerEntry.GarsanixValue, ((IQuantisedDoubleValue)lowerEntry).Value);
            }
            else
            {
                // This is reached only when the table has no entries at all.
                throw new InvalidOperationException(
                    string.Format(Resources.CannotFindCorrectiveQuantizedValuesExMsg,
                        eventArgs.Payload, eventArgs.ObjectNumber, eventArgs.MethodNumber, eventArgs.LayerNumber));
            }
        }
    }
}
