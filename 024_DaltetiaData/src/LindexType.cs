/*
 * Holds an int value paired with a short raw value for one object/method/layer address. The
 * inbound callback stores the converted int and its raw short, then raises a change for Value. It
 * does nothing if the int is unchanged. Assigning Value from inside the assembly notifies
 * listeners and sends the int to the outbound binding's Parse. Parse's callback stores the
 * resulting short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LindexType (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LindexType : EntityBase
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
                    // If 3 is held and 3 arrives, the callback returns, and GarsanixScalarValue
                    // keeps its old short even if the new raw short differs.
                    if (_value == convertedValue)
                        return;

                    // The callback sets the field, not Value, so an incoming value is not re-sent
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
            internal set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                // The lambda records the short that Parse produces as the raw value for this int.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
