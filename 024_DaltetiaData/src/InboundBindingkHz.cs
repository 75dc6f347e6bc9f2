/*
 * Converts a scalar payload to a double for ReceiveConvertedValue with the Type3 fallback, which
 * undoes log scaling and multiplies by 1000, until Init installs a nearest-match table built from
 * the items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    public sealed class InboundBindingkHz : InboundBindingBase, IInboundScalarBinding, IConfigureInboundBindQuantizedLookup
    {
        [IgnoreDataMember]
        private IDoublePayloadInvocationProvider _fallbackInvoker;

        [IgnoreDataMember]
        private IDoublePayloadInvocationProvider _invoker;

        /// <summary>
        /// The action that will receive the converted payload value
        /// </summary>
        [IgnoreDataMember]
        internal DoubleValueArrivedDelegate ReceiveConvertedValue { get; set; }

        public InboundBindingkHz()
        {
            _fallbackInvoker = new Type3PayloadInvocationFallbackProvider();
            _invoker = _fallbackInvoker;
        }

        public void Init(IReadOnlyList<IQuantisedItem> items, int quantizedKey)
        {
            // First throws when items is empty; a first item that is not a double entry leaves the
            // invoker unchanged.
            if (items.First() is IQuantisedDoubleValue)
            {
                _invoker = new QuantizedDoublePayloadInvocationProvider { QuantizedKey = quantizedKey };
                _invoker.Init(items);
            }
        }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs)
        {
            // Parse before Init always goes to the fallback.
            _invoker.Parse(eventArgs, ReceiveConvertedValue);
        }
    }
}
