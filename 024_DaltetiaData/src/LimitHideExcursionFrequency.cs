/*
 * Holds one int setting carried by ScalarConvNone bindings. The InboundBinding setter casts the
 * binding and attaches a callback taking a raw short and a converted int. The callback updates the
 * field, GarsanixScalarValue and listeners directly, so received values are not pushed back
 * through the outbound binding. Assigning Value is the outgoing route: it notifies and then passes
 * the int and the entity's identifying numbers to Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideExcursionFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideExcursionFrequency: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                // Only an InboundBindingScalarConvNone passes this cast; any other binding type
                // throws before a handler is attached.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    // A repeated reading returns early, keeping the previous GarsanixScalarValue.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingScalarConvNone _outboundBinding;
        /// <summary>
        /// OutboundBinding has no DataMember attribute, so data-contract serialization does not
        /// include it.
        /// </summary>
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
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Without an outbound binding the change stays local and GarsanixScalarValue is
                // untouched.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
