/*
 * Keeps an int setting in step with ScalarConvNone bindings and property-change listeners. A
 * callback installed by the InboundBinding setter takes each incoming raw short and converted int,
 * stores them and notifies once. It does not go through the Value setter, so nothing is sent back
 * out. Assigning Value takes the outgoing path, which notifies and then calls the outbound
 * binding's Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideExcursionMinFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideExcursionMinFrequency: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    // An incoming 3 while Value is already 3 ends here, whatever raw short came
                    // with it.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingScalarConvNone _outboundBinding;
        public override OutboundBindingBase OutboundBinding
        {
            get => _outboundBinding;
            // The cast requires an OutboundBindingScalarConvNone; any other binding type throws
            // InvalidCastException.
            set => _outboundBinding = (OutboundBindingScalarConvNone)value;
        }
         
        [IgnoreDataMember][NonSerialized] private int _value;
        [DataMember] public int Value 
        { 
            get => _value; 
            set 
            {
                if (_value == value) { return; }
                _value = value;
                // Listeners run before Parse, while GarsanixScalarValue still holds the old raw
                // value.
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
