/*
 * Couples an int setting to ScalarConvNone bindings. Incoming readings reach a callback attached
 * in the InboundBinding setter, which writes the converted int and raw short and raises a
 * notification. Because it bypasses the Value setter, a reading is never echoed to the outbound
 * binding. Outgoing changes begin at the public Value setter, which notifies and then calls Parse
 * with the entity's object, method, data-type and layer numbers.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideExcursionMode (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideExcursionMode: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    // Repeated readings end here; GarsanixScalarValue keeps its earlier value.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    // The raw short is set before notifying, so listeners read the
                    // GarsanixScalarValue of the same reading.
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
                // Assigning the current int, such as 2 over 2, returns without notifying or
                // calling Parse.
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
