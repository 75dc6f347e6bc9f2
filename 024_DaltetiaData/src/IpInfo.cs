/*
 * Holds one int setting that moves between an inbound binding, an outbound binding and
 * property-change listeners. Readings from the inbound binding arrive through a callback that
 * writes the backing field directly. They update Value and the raw GarsanixScalarValue without
 * going back out through the outbound binding. Local assignments to Value go the other way: they
 * notify first and then hand the new value to the outbound binding's Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerDisplay("{Value}  IpInfo (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    public sealed class IpInfo: EntityBase
    {
        [IgnoreDataMember][NonSerialized] private InboundBindingEnumSelect _inboundBinding;
        [DataMember] public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set { 
                // Any binding that is not an InboundBindingEnumSelect fails this cast with an
                // InvalidCastException.
                _inboundBinding = (InboundBindingEnumSelect)value;
                // This is a plain assignment, so a binding set here loses whatever handler it had
                // before.
                _inboundBinding.ReceiveConvertedValue = (short garsanixValue, int convertedValue) =>
                {
                    if (_value == convertedValue) { return; }
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }
        
         
        [IgnoreDataMember][NonSerialized] private OutboundBindingEnumSelect _outboundBinding;
        public override OutboundBindingBase OutboundBinding
        {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingEnumSelect)value;
        }
         
        [IgnoreDataMember][NonSerialized] private int _value;
        [DataMember] public int Value 
        { 
            get => _value; 
            // Only code inside this assembly can set Value; other callers can only read it.
            internal set 
            {
                if (_value == value) { return; }
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
