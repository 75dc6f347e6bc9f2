/*
 * Mirrors an int setting between ScalarConvNone bindings and property-change listeners. A callback
 * installed in the InboundBinding setter writes incoming converted ints and raw shorts directly
 * and raises one notification, so received readings never travel back through the outbound
 * binding. The Value setter is the outgoing route: it notifies and then calls Parse. The callback
 * passed to Parse stores any raw short it reports in GarsanixScalarValue.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideThermalAttack (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideThermalAttack: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    // The raw short is stored before the notification, so listeners see it
                    // together with the new Value.
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingScalarConvNone _outboundBinding;
        public override OutboundBindingBase OutboundBinding
        {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingScalarConvNone)value;
        }
         
        [IgnoreDataMember][NonSerialized] private int _value;
        [DataMember] public int Value 
        { 
            get => _value; 
            set 
            {
                // Setting the value it already holds, for example 1 over 1, returns without
                // notifying or parsing.
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
