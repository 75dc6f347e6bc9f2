/*
 * Mirrors one int between the object model and two bindings. Values that arrive through the
 * inbound binding's callback are stored and announced without going back out. Values set on Value
 * are stored, announced and then handed to the outbound binding's Parse, together with
 * ObjectNumber, MethodNumber, MethodDataType and LayerNumber. An equal value is ignored on both
 * paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  ContractorShelfEqHide (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class ContractorShelfEqHide : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private int _value;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The cast fixes the binding type: a binding of any other kind throws
                // InvalidCastException, and a null binding passes the cast but throws when the
                // callback is attached.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue)
                {
                    if (_value == convertedValue)
                        return;

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");
                };
            }
        }
        
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }

        [DataMember]
        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;

                _value = value;
                
                // Listeners run before Parse, so during the notification GarsanixScalarValue has
                // not yet been updated for this change.
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue)
                {
                    GarsanixScalarValue = garsanixValue;
                });
            }
        }
        
    }
}
