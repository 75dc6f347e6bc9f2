/*
 * Holds a temperature as a double for one object, method and layer address, with temperature
 * bindings in both directions. Device readings arrive converted through the inbound callback,
 * which also keeps the raw scalar. Writes through Value store the number, notify listeners and
 * pass it to the outbound binding's Parse together with the address and MethodDataType.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HeatsinkTemperature (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class HeatsinkTemperature : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingTempDegrees _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingTempDegrees)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    // Double equality is exact. NaN never equals itself, so repeated NaN readings
                    // notify every time, while 0.0 and -0.0 compare equal and raise no notice.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingTempDegrees _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingTempDegrees)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private double _value;

        [DataMember]
        public double Value { get { return _value; } set { 
            
            // The same exact comparison applies to writes. A new value of 21.5 over 21.5 is
            // skipped, but 21.500001 is sent.
            if (_value == value) return;
            _value = value;
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixScalarValue = garsanixValue);} }
    }
}
