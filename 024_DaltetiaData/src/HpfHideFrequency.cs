/*
 * Holds an integer flag or setting for one object, method and layer address with scalar bindings
 * that do no conversion. The inbound callback applies changed readings, with their raw scalar, and
 * raises "Value". The public Value setter applies local changes, notifies listeners and then
 * forwards the number and its address to the outbound binding's Parse.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HpfHideFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HpfHideFrequency : EntityBase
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
                // A binding that is not InboundBindingScalarConvNone fails this cast, and a null
                // binding fails when the callback is assigned.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue) return;
                    // A reading that equals the stored number has already returned, so the raw
                    // value and listeners are left alone.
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
            
            if (_value == value) return;
            _value = value;
            // Without an outbound binding attached, the change is stored and announced but not
            // parsed.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
