/*
 * Holds an int value chosen through an enum-select binding pair, with a short raw value alongside
 * it. The inbound callback stores a changed int with its raw short and raises a change for Value.
 * Setting Value publicly notifies listeners and passes the int, with the entity's address and data
 * type, to the outbound Parse. Parse's callback stores the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LpfShape (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LpfShape : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingEnumSelect _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingEnumSelect)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
                { 
                    // If the held int equals the incoming one, neither the int nor the raw short
                    // is updated.
                    if (_value == convertedValue)
                        return;

                    // The field is assigned directly, so Value's setter and its Parse call are
                    // skipped for received values.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingEnumSelect _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingEnumSelect)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private int _value;

        [DataMember]
        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");
                // The lambda stores whatever raw short Parse hands back for the new int.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
