/*
 * Holds a double value with a short raw form and links it to a pair of bindings typed for this
 * quantity. Inbound, the callback stores a changed double with its raw short and raises a change
 * for Value. Outbound, an internal assignment to Value notifies listeners and hands the double to
 * the binding's Parse. Parse's callback stores the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  MeterLevel (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class MeterLevel : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingDecibels _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) 
                { 
                    // Since the comparison is exact, two doubles that differ only in the last bit
                    // are still treated as a change.
                    if (_value == convertedValue)
                        return;

                    // Assigning the field keeps the inbound path from calling Parse through
                    // Value's setter.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingDecibels _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingDecibels)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private double _value;

        [DataMember]
        public double Value
        {
            get { return _value; }
            internal set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                // Without an outbound binding, an internal assignment only updates the field and
                // notifies listeners.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
