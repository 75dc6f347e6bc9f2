/*
 * Couples an int setting to ScalarConvNone inbound and outbound bindings. The callback installed
 * by the InboundBinding setter records each changed converted int with its raw short and notifies.
 * It bypasses the Value setter, so incoming values never reach the outbound binding. The Value
 * setter covers outgoing changes: it notifies, then asks the outbound binding to parse the int
 * with this entity's object, method, data-type and layer numbers.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideHeadroom2 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideHeadroom2: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    // An unchanged reading returns here, leaving GarsanixScalarValue at its
                    // earlier raw value and raising nothing.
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
                // Listeners are notified while GarsanixScalarValue still holds the old raw value;
                // only the callback passed to Parse changes it afterwards.
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
