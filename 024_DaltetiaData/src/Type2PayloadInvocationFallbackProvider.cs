/*
 * Fallback that scales linearly: the callback gets the raw payload and the payload divided by
 * Consts.LogDbScalingVal.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.Data
{
    internal sealed class Type2PayloadInvocationFallbackProvider : IDoublePayloadInvocationProvider
    {
        public void Init(IReadOnlyList<IQuantisedItem> quantisedItems)
        {
            throw new NotImplementedException("By design");
        }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs, DoubleValueArrivedDelegate ReceiveConvertedValue)
        {
            // A null callback makes this a no-op.
            ReceiveConvertedValue?.Invoke(eventArgs.Payload, eventArgs.Payload / Consts.LogDbScalingVal);
        }
    }
}
