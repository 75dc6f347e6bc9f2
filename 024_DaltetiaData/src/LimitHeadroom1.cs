/*
 * Keeps a double setting in step with decibel-typed bindings and property-change listeners.
 * Inbound readings are handled by a callback installed when InboundBinding is set. It records the
 * converted double and the raw short and raises one notification, bypassing the Value setter so
 * the outbound binding is not called. Assigning Value notifies and then hands the new double, with
 * the entity's identifying numbers, to OutboundBinding.Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHeadroom1 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHeadroom1: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingDecibels _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingDecibels)value;
                // Assigning with = replaces any handler this binding already held, so only the
                // latest entity set on it receives readings.
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, double convertedValue) =>
                {
                    // Repeated readings end here without touching GarsanixScalarValue or raising a
                    // notification.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingDecibels _outboundBinding;
        public override OutboundBindingBase OutboundBinding
        {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingDecibels)value;
        }
         
        [IgnoreDataMember][NonSerialized] private double _value;
        [DataMember] public double Value 
        { 
            get => _value; 
            set 
            {
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // With no outbound binding set, the ?. skips Parse and GarsanixScalarValue keeps
                // its previous value.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
