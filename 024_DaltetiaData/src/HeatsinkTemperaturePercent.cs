/*
 * Holds a percentage as a double for one object, method and layer address, with percent bindings
 * in both directions. The inbound callback receives the raw scalar and the converted value, stores
 * both on a change and raises "Value". Writing Value stores the number, notifies listeners, then
 * gives it to the outbound binding's Parse along with the address and MethodDataType.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HeatsinkTemperaturePercent (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HeatsinkTemperaturePercent : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingPercent _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // The binding must be InboundBindingPercent; installing the callback here is what
                // starts readings flowing into this entity.
                _inboundBinding = (InboundBindingPercent)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingPercent _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingPercent)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private double _value;

        [DataMember]
        public double Value { get { return _value; } set { 
            
            // The comparison is exact, so 50.0 over 50.0 returns, but any tiny difference from
            // arithmetic counts as a change and is sent.
            if (_value == value) return;
            _value = value;
            // The raw GarsanixScalarValue on the write path comes only from the callback Parse may
            // invoke.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
