/*
 * Holds an int value with a short raw value and ties it to a no-conversion scalar binding pair.
 * Inbound, when the converted int changes, the callback stores it with its raw short and raises a
 * change for Value. Outbound, the public Value setter notifies listeners and calls Parse with the
 * entity's address and data type. Parse's callback stores the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LpfHideFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LpfHideFrequency : EntityBase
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
                    // An unchanged int returns early, so the raw short is only refreshed when the
                    // converted value changes.
                    if (_value == convertedValue)
                        return;

                    // The field is set directly, so an inbound value does not loop back out
                    // through Parse.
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
            set
            {
                // Assigning the current value again, say 5 when 5 is held, notifies nobody and
                // sends nothing.
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
