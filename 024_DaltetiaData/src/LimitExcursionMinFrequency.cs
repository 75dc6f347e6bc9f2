/*
 * Couples a double setting to kHz-typed bindings. Incoming readings arrive as a raw short plus a
 * converted double. They update the field, the raw value and listeners in one step, without
 * passing through the Value setter and so without reaching the outbound binding. Outgoing changes
 * start at the public Value setter, which notifies and then asks the outbound binding to parse the
 * new double.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitExcursionMinFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitExcursionMinFrequency: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingkHz _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                // The cast requires an InboundBindingkHz; any other binding type throws
                // InvalidCastException here.
                _inboundBinding = (InboundBindingkHz)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, double convertedValue) =>
                {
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
                // Setting the same double again, for example 5.0 twice, returns here without
                // notifying or parsing.
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
