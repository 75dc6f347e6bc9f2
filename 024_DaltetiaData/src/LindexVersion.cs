/*
 * Stores an int value with a short raw counterpart and mirrors it across an inbound and an
 * outbound binding. Data that arrives through the inbound callback updates the field and the raw
 * short, then notifies listeners. Internal assignments to Value notify listeners and pass the int,
 * with this entity's address and data type, to Parse. Parse's callback records the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LindexVersion (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LindexVersion : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The cast requires this exact binding type; any other type throws
                // InvalidCastException.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
                { 
                    // An equal int returns before anything changes, so both Value and
                    // GarsanixScalarValue stay as they were.
                    if (_value == convertedValue)
                        return;

                    // Assigning the field bypasses Value's setter, so received data is not echoed
                    // out through Parse.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private int _value;

        [DataMember]
        public int Value
        {
            get { return _value; }
            internal set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
