/*
 * Holds one int setting carried by ScalarConvNone bindings in both directions. The InboundBinding
 * setter installs a callback that stores each new converted int with its raw short and notifies,
 * without touching the outbound binding. The Value setter is the outgoing route. On a real change
 * it notifies and then passes the int, with the entity's identifying numbers, to the outbound
 * binding's Parse, which can hand back a raw short.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideExcursionThreshold (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideExcursionThreshold: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingScalarConvNone)value;
                // This replaces, rather than adds to, any handler the binding already had.
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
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
        /// <summary>
        /// Value is a data member while _value is excluded, so the data-contract serializer reads
        /// and writes this property.
        /// </summary>
        [DataMember] public int Value 
        { 
            get => _value; 
            set 
            {
                if (_value == value) { return; }
                _value = value;
                // Listeners are notified before Parse updates GarsanixScalarValue.
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
