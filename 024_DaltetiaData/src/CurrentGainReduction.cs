/*
 * Holds a double fed by decibel bindings, and outside code can only read it because the setter is
 * internal. Inbound values arrive as a raw short plus a converted double and go straight into the
 * field. Internal assignments notify first and then go to the outbound binding's Parse, whose
 * callback stores the raw short. Both paths skip a value that is exactly equal to the stored one.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  CurrentGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data"), Serializable]
    public sealed class CurrentGainReduction : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingDecibels _inboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingDecibels _outboundBinding;
        
        [NonSerialized, IgnoreDataMember]
        private double _value;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue)
                {
                    // Exact == on doubles: any tiny difference counts as a change, while NaN never
                    // matches, so a repeated NaN still notifies.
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
            set { _outboundBinding = (OutboundBindingDecibels)value; }
        }

        [DataMember]
        public double Value {
            get { return _value; }
            // Only code in the same assembly can assign; everyone else sees values that came in
            // through the inbound binding.
            internal set
            {
                if (_value == value)
                    return;

                _value = value;
                
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue)
                {
                    GarsanixScalarValue = garsanixValue;
                });
            }
        }
        
    }
}
