/*
 * Holds an int setting exchanged through ScalarConvNone bindings. Setting InboundBinding casts the
 * binding and attaches a callback that stores each changed converted int and its raw short, then
 * notifies. The callback does not call the Value setter, so incoming readings are not forwarded to
 * the outbound binding. Assigning Value runs the outgoing route, notifying first and then handing
 * the int and the entity's identifying numbers to Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideSplitFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideSplitFrequency: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                // Only an InboundBindingScalarConvNone is accepted; any other binding type throws
                // InvalidCastException.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    // A repeated reading stops here and keeps the previous GarsanixScalarValue.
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
            // OutboundBinding is not a data member, so of the two bindings only InboundBinding
            // appears in the data contract.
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
                // Listeners are told before Parse, while GarsanixScalarValue still holds the old raw
                // value.
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
