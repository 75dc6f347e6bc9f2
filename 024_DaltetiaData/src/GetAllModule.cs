/*
 * Tracks an integer for one object, method and layer address with scalar bindings that do no
 * conversion. Device readings enter through the callback that the InboundBinding setter installs.
 * Local writes enter through the public Value setter, which notifies listeners and then calls the
 * outbound Parse with the address and MethodDataType. The two paths share _value and
 * GarsanixScalarValue.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  GetAllModule (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class GetAllModule : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The binding must be InboundBindingScalarConvNone; the cast throws for any other
                // type.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // Skips identical readings, leaving both Value and GarsanixScalarValue as they
                    // were.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private int _value;

        [DataMember]
        public int Value { get { return _value; } set { 
            
            // Assigning the current number again, for example 5 over 5, returns here with no
            // notice and no Parse call.
            if (_value == value) return;
            _value = value;
            // Parse receives the address parts with the value and may call back with the raw form
            // to store.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
