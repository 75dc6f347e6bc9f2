/*
 * Tracks one double setting fed by decibel-typed bindings in both directions. Readings come in
 * through a callback that the InboundBinding setter installs on the binding. That callback writes
 * _value and GarsanixScalarValue directly and raises a change notification, so an incoming reading
 * never triggers the outbound Parse. Values set from inside the assembly take the reverse route,
 * through the Value setter to OutboundBinding.Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitExcursionGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitExcursionGainReduction: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingDecibels _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, double convertedValue) =>
                {
                    // An unchanged converted value keeps the previous GarsanixScalarValue, even if
                    // the raw value differs.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    // The raw short is stored before the notification, so listeners already see
                    // the new GarsanixScalarValue.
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
            // Only code in this assembly can assign Value, and exact equality decides whether
            // anything happens.
            internal set 
            {
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
