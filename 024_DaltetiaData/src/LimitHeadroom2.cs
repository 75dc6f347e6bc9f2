/*
 * Mirrors one double setting between decibel-typed inbound and outbound bindings. Incoming
 * converted values are written straight to the backing field, together with the raw short, by the
 * callback installed in the InboundBinding setter. They notify listeners but never call the
 * outbound binding. Outgoing changes go through the Value setter, which notifies first and then
 * calls Parse on the outbound binding.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHeadroom2 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHeadroom2: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingDecibels _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, double convertedValue) =>
                {
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    // The raw value is stored before notifying, so listeners see Value and
                    // GarsanixScalarValue from the same reading.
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
                // Equality is exact: 0.5 then 0.5 stops here, and -0.0 after 0.0 also stops
                // because the two compare equal.
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
