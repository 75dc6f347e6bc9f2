/*
 * Keeps an int setting in step with ScalarConvNone bindings and property-change listeners.
 * Incoming readings arrive through a callback that the InboundBinding setter installs. It writes
 * the converted int and raw short straight to the entity and notifies, skipping the Value setter
 * so the reading is not sent back out. Assigning Value is the outgoing path, which notifies and
 * then calls Parse on the outbound binding.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  LimitHideHeadroom1 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class LimitHideHeadroom1: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingScalarConvNone _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                // Any binding that is not an InboundBindingScalarConvNone fails this cast before
                // the callback is attached.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    // Unchanged readings return without updating GarsanixScalarValue or notifying.
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingScalarConvNone _outboundBinding;
        /// <summary>
        /// Unlike InboundBinding, this property carries no DataMember attribute, so it is left out
        /// of data-contract serialization.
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
                // Notification comes first; GarsanixScalarValue changes only once Parse calls back.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
