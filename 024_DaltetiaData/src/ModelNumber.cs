/*
 * Holds an int value and its short raw value and keeps them in sync through a no-conversion scalar
 * binding pair. Inbound, the callback stores a changed int and its short and raises a change for
 * Value. Outbound, assignments to Value from inside the assembly notify listeners and go to Parse
 * with the entity's address and data type. Parse's callback stores the short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ModelNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ModelNumber : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
                { 
                    // If 7 is held and 7 arrives, nothing happens, and the raw short is not
                    // refreshed either.
                    if (_value == convertedValue)
                        return;

                    // The callback assigns the field, so a received value is not passed to the
                    // outbound Parse.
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
            // Only code in this assembly can set Value. A repeated value returns before notifying
            // listeners or parsing.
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
