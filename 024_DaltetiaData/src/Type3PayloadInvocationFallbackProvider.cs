/*
 * Fallback that reverses the log scaling and multiplies by 1000; payload 0 gives 1000.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
    internal sealed class Type3PayloadInvocationFallbackProvider : IDoublePayloadInvocationProvider
    {
        public void Init(IReadOnlyList<IQuantisedItem> quantisedItems)
        {
            throw new NotImplementedException("By design");
        }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs, DoubleValueArrivedDelegate ReceiveConvertedValue)
        {
            var payload = (double)eventArgs.Payload;
            var interim = 1000 * Math.Pow(10, payload / Consts.LogDbScalingVal20);
           // Results under 100 keep one decimal (42.37 becomes 42.4), larger ones round to whole
           // numbers (1234.6 becomes 1235).
           ReceiveConvertedValue?.Invoke(eventArgs.Payload, interim < 100 ? Math.Round(interim, 1) : Math.Round(interim));
        }
    }
}
