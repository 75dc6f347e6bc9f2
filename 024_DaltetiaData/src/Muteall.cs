/*
 * Holds a bool value with a short raw form and links it to a bool binding pair. Inbound, the
 * callback stores a changed bool and its raw short and raises a change for Value. Outbound, the
 * public Value setter notifies listeners and passes the bool to Parse. Parse's callback stores the
 * raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  Muteall (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class Muteall : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBool _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBool)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, bool convertedValue) 
                { 
                    // If true is held and true arrives, the callback returns, and the raw short is
                    // not updated.
                    if (_value == convertedValue)
                        return;

                    // The field is written directly, so an inbound bool does not trigger Parse.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingBool _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBool)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private bool _value;

        [DataMember]
        public bool Value
        {
            get { return _value; }
            set
            {
                // Setting true twice runs the body once. The second call returns before notifying
                // listeners or calling Parse.
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
