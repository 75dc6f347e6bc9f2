/*
 * Holds a double value with a short raw value, kept in step with a pair of bindings typed for this
 * quantity. Inbound, a changed double is stored with its raw short, and a change for Value is
 * raised. Outbound, an assignment from within the assembly notifies listeners and sends the double
 * to Parse. Parse's callback stores the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  MainsSupplyCurrent (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class MainsSupplyCurrent : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingAmps _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingAmps)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) 
                { 
                    // The comparison is exact equality on doubles, so only a bit-identical value
                    // counts as unchanged.
                    if (_value == convertedValue)
                        return;

                    // Updating the field rather than Value keeps a received reading from being
                    // sent back through Parse.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingAmps _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingAmps)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private double _value;

        [DataMember]
        public double Value
        {
            get { return _value; }
            // The setter is internal, so outside code can read Value but cannot push it out
            // through Parse.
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
