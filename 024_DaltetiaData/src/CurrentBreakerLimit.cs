/*
 * Holds a double in step with amps bindings. The inbound binding delivers a raw short together
 * with its converted double. Setting Value hands the double to the outbound binding's Parse, which
 * returns a raw short through its callback. Received values bypass the setter, so they are not
 * sent back out.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  CurrentBreakerLimit (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class CurrentBreakerLimit : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingAmps _inboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingAmps _outboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private double _value;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingAmps)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue)
                {
                    // Doubles are compared exactly with ==, so 1.0 and 1.0000001 count as
                    // different. NaN never equals itself, so each incoming NaN passes this check
                    // and notifies again.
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
            set { _outboundBinding = (OutboundBindingAmps)value; }
        }

        [DataMember]
        public double Value
        {
            get { return _value; }
            set
            {
                // The same exact test applies here: a NaN assigned over a NaN is stored, announced
                // and parsed again.
                if (_value == value)
                    return;

                _value = value;
                
                NotifyPropertyChanged("Value");

                // The double is converted into a short; GarsanixScalarValue changes only when the
                // callback runs.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue)
                {
                    GarsanixScalarValue = garsanixValue;
                });
            }
        }
        
    }
}
