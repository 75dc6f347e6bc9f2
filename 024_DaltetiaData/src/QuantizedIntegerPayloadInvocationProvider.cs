using System;
using System.Collections.Generic;
using Daltetia.Data.Properties;

namespace Daltetia.Data
{
    /// <summary>
    /// The short-valued twin of the double lookup. It picks the same nearest entry and reports
    /// IQuantisedShortValue.Value as an int.
    /// </summary>
    internal sealed class QuantizedIntegerPayloadInvocationProvider : IIntegerPayloadInvocationProvider
    {
        private IReadOnlyList<IQuantisedItem> QuantisedItems;

        public void Init(IReadOnlyList<IQuantisedItem> quantisedItems)
        {
            QuantisedItems = quantisedItems;
        }

        /// <summary>
        /// The callback gets the matched GarsanixValue unless the match is exact, and ties go to the
        /// lower entry. An empty table throws.
        /// </summary>
        public void Parse(GarsanixScalarMessageEventArgs eventArgs, IntValueArrivedDelegate ReceiveConvertedValue)
        {
            IQuantisedItem lowerEntry = null;
            IQuantisedItem upperEntry = null;
            var payload = eventArgs.Payload;
            foreach (var q in QuantisedItems)
            {
                var entryBaseValue = q.GarsanixValue;
                if (entryBaseValue < payload && (null == lowerEntry || (lowerEntry.GarsanixValue < entryBaseValue)))
                {
                    // A lower value that is also the closest to our desired value - there may be a more optimal match so don't break
                    lowerEntry = q;
                }

                if (entryBaseValue == payload)
                {
                    // An exact match in the quantizing list - no extra maths required
                    ReceiveConvertedValue?.Invoke(eventArgs.Payload, ((IQuantisedShortValue)q).Value);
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

            if (haveUpper && haveLower && !ReferenceEquals(upperEntry, lowerEntry))
            {

                // Our value is between two others in our quantized dictionary
                // Want to decide which is closer

                var upperDiff = upperEntry.GarsanixValue - eventArgs.Payload;
                var lowerDiff = eventArgs.Payload - lowerEntry.GarsanixValue;
                // Equal distances go to the lower entry. For example, entries 4 and 8 with payload
                // 6 report 4.
                if (upperDiff < lowerDiff)
                {
                    ReceiveConvertedValue?.Invoke(upperEntry.GarsanixValue, ((IQuantisedShortValue)upperEntry).Value);
                }
                else
                {
                    ReceiveConvertedValue?.Invoke(lowerEntry.GarsanixValue, ((IQuantisedShortValue)lowerEntry).Value);
                }
            }
            else if (haveUpper)
            {
                ReceiveConvertedValue?.Invoke(upperEntry.GarsanixValue, ((IQuantisedShortValue)upperEntry).Value);
            }
            else if (haveLower)
            {
                ReceiveConvertedValue?.Invoke(lowerEntry.GarsanixValue, ((IQuantisedShortValue)lowerEntry).Value);
            }
            else
            {
                // This is reached only when the table has no entries.
                throw new InvalidOperationException(
                    string.Format(Resources.CannotFindCorrectiveQuantizedValuesExMsg,
                        eventArgs.Payload, eventArgs.ObjectNumber, eventArgs.MethodNumber, eventArgs.LayerNumber));
            }
        }
    }
}
