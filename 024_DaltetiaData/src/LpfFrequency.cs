/*
 * Holds a double value whose raw counterpart is a short, and links it to a pair of bindings typed
 * for this quantity. Inbound, the callback stores the converted double and the raw short, then
 * raises a change for Value. Outbound, the public Value setter notifies listeners and asks the
 * binding to Parse the double. Parse's callback stores the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LpfFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LpfFrequency : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingkHz _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingkHz)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) 
                { 
                    // Doubles are compared exactly, so 1.0 and 1.0000001 count as different and
                    // both get stored and notified.
                    if (_value == convertedValue)
                        return;

                    // Using the field rather than Value keeps an inbound update from triggering
                    // Parse.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingkHz _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingkHz)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private double _value;

        [DataMember]
        public double Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                // When no outbound binding is set, the ?. skips Parse, and the raw short stays at
                // its previous value.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
