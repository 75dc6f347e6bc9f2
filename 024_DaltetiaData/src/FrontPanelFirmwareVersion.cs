/*
 * Holds an integer reading for one object, method and layer address. An inbound scalar binding
 * pushes the raw and converted values into it through a callback, and the internal Value setter
 * sends changes out through the outbound binding's Parse. Both paths compare the new value with
 * the stored one first and do nothing on a match, so listeners get one "Value" notice for each
 * real change.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FrontPanelFirmwareVersion (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class FrontPanelFirmwareVersion : EntityBase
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
                // A binding of any other type fails this cast. The callback is attached as soon as
                // the binding is stored.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // An unchanged reading returns early, so GarsanixScalarValue keeps its previous
                    // raw value.
                    if (_value == convertedValue) return;
                    // Writing the field directly keeps a reading from reaching Parse. The raw
                    // value is set before the notice, so listeners see both already updated.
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
        public int Value { get { return _value; } internal set { 
            
            if (_value == value) return;
            _value = value;
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
