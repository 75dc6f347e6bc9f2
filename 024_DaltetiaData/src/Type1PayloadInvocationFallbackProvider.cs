/*
 * Fallback that reverses a logarithmic scaling: the callback gets 10 to the power of payload over
 * Consts.LogDbScalingVal20, so payload 0 gives 1.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
    internal sealed class Type1PayloadInvocationFallbackProvider : IDoublePayloadInvocationProvider
    {
        public void Init(IReadOnlyList<IQuantisedItem> quantisedItems)
        {
            // The bindings only call Init on a quantized provider, never on a fallback.
            throw new NotImplementedException("By design");
        }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs, DoubleValueArrivedDelegate ReceiveConvertedValue)
        {
            if (null == ReceiveConvertedValue)
            {
                return;
            }

            ReceiveConvertedValue(eventArgs.Payload, Math.Pow(10, eventArgs.Payload / Consts.LogDbScalingVal20));
        }
    }
}
