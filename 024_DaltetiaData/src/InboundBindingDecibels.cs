/*
 * Delivers a scalar payload as a double to ReceiveConvertedValue: by default via the Type2
 * fallback (payload divided by Consts.LogDbScalingVal), and after Init via the nearest entry in a
 * lookup table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    public sealed class InboundBindingDecibels : InboundBindingBase, IInboundScalarBinding, IConfigureInboundBindQuantizedLookup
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

        public InboundBindingDecibels()
        {
            _fallbackInvoker = new Type2PayloadInvocationFallbackProvider();
            _invoker = _fallbackInvoker;
        }


        public void Init(IReadOnlyList<IQuantisedItem> items, int quantizedKey)
        {
            // Checks only the first item; an empty list makes First throw, and a first item that
            // is not a double entry keeps the fallback or earlier table.
            if (items.First() is IQuantisedDoubleValue)
            {
                _invoker = new QuantizedDoublePayloadInvocationProvider { QuantizedKey = quantizedKey };
                _invoker.Init(items);
            }
        }

        public void Parse(GarsanixScalarMessageEventArgs eventArgs)
        {
            _invoker.Parse(eventArgs, ReceiveConvertedValue);
        }
    }
}
