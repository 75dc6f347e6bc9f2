/*
 * Has the same shape as the double provider, but Parse reports through IntValueArrivedDelegate,
 * passing the raw short and an int.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
    internal interface IIntegerPayloadInvocationProvider
    {
        void Init(IReadOnlyList<IQuantisedItem> quantisedItems);
        void Parse(GarsanixScalarMessageEventArgs eventArgs, IntValueArrivedDelegate ReceiveConvertedValue);
    }
}
