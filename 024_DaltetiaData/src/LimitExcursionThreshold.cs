/*
 * Holds one double setting exchanged through Log-typed bindings. The InboundBinding setter casts
 * the binding and installs a callback that stores each new converted double with its raw short and
 * then notifies. The callback skips the Value setter, so received readings do not flow on to the
 * outbound binding. Assigning Value runs the outgoing path, ending in OutboundBinding.Parse with
 * the entity's object, method, data-type and layer numbers.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitExcursionThreshold (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitExcursionThreshold: EntityBase
    {
        /// <summary>
        /// This field is marked IgnoreDataMember and NonSerialized, so the binding object itself is
        /// not stored by either serializer.
        /// </summary>
        [IgnoreDataMember][NonSerialized] private InboundBindingLog _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                _inboundBinding = (InboundBindingLog)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, double convertedValue) =>
                {
                    // Exact double comparison: a repeated reading is dropped, and GarsanixScalarValue
                    // keeps its earlier raw value.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingLog _outboundBinding;
        public override OutboundBindingBase OutboundBinding
        {
            get => _outboundBinding;
            // A binding of any type other than OutboundBindingLog fails this cast.
            set => _outboundBinding = (OutboundBindingLog)value;
        }
         
        [IgnoreDataMember][NonSerialized] private double _value;
        [DataMember] public double Value 
        { 
            get => _value; 
            set 
            {
                if (_value == value) { return; }
                _value = value;
                // Notification precedes Parse, so listeners still see the previous
                // GarsanixScalarValue.
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
