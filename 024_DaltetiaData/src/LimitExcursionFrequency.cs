/*
 * Mirrors one double setting between kHz-typed inbound and outbound bindings and property-change
 * listeners. The inbound callback receives the raw short and the converted double, stores both and
 * notifies. It bypasses the Value setter, so nothing is re-sent through Parse. Assigning Value
 * notifies and then passes the double to the outbound binding together with the entity's object,
 * method, data-type and layer numbers.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitExcursionFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitExcursionFrequency: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingkHz _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingkHz)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, double convertedValue) =>
                {
                    // Doubles are compared exactly, so 1.0 followed by 1.0000001 counts as a
                    // change and notifies.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingkHz _outboundBinding;
        public override OutboundBindingBase OutboundBinding
        {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingkHz)value;
        }
         
        [IgnoreDataMember][NonSerialized] private double _value;
        [DataMember] public double Value 
        { 
            get => _value; 
            set 
            {
                // A NaN never equals the stored value, so each NaN assignment notifies and calls
                // Parse again.
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
