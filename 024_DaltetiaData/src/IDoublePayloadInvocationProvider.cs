/*
 * Init receives a list of quantised items, and Parse reports values from scalar message args
 * through the supplied double callback.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
    internal interface IDoublePayloadInvocationProvider
    {
        void Init(IReadOnlyList<IQuantisedItem> quantisedItems);
        void Parse(GarsanixScalarMessageEventArgs eventArgs, DoubleValueArrivedDelegate ReceiveConvertedValue);
    }
}
