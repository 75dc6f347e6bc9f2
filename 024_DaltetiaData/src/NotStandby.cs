/*
 * Stores a bool value and its short raw value for one object/method/layer address, kept in step by
 * a bool binding pair. The inbound callback updates both and raises a change for Value only when
 * the bool changes. Public assignments to Value notify listeners and hand the bool to the outbound
 * Parse. Parse's callback records the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  NotStandby (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class NotStandby : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingBool _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // A binding of any other type makes this cast throw InvalidCastException.
                _inboundBinding = (InboundBindingBool)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, bool convertedValue) 
                { 
                    // An unchanged bool returns early, leaving GarsanixScalarValue at its earlier
                    // short.
                    if (_value == convertedValue)
                        return;

                    // Assigning the field bypasses Value's setter, so received state is not sent
                    // back through Parse.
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
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                // The ?. skips Parse while no outbound binding is set. The new bool is still
                // stored and notified.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
