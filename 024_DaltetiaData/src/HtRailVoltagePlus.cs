/*
 * Mirrors a double reading between EntityBase and an InboundBindingLog / OutboundBindingLog pair.
 * Changes arriving through the inbound binding set _value, then GarsanixScalarValue, then a
 * "Value" notice, and are not passed on to the outbound side. Changes made by code in the assembly
 * through Value go the other way: field, notice, then OutboundBindingLog.Parse.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [Serializable()]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  HtRailVoltagePlus (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class HtRailVoltagePlus: EntityBase
    {
        [NonSerialized()]
        [IgnoreDataMember()]
        private InboundBindingLog _inboundBinding;
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private OutboundBindingLog _outboundBinding;
        
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingLog)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue)
                    {
                        return;
                    }
                    
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    this.NotifyPropertyChanged("Value");
                };
            }
        }
    
        /// <summary>
        /// This property has no DataMember, so the outbound binding is not carried by the data
        /// contract. Until it is assigned again, Value changes are not parsed.
        /// </summary>
        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingLog)value; }
        }
        
        [NonSerialized()]
        [IgnoreDataMember()]
        private double _value;
    
        [DataMember]
        public double Value
        {
            get
            {
                return _value;
            }
            // The setter is internal: code outside this assembly can read Value but can change it
            // only through the inbound binding's callback.
            internal set
            {
                if (_value == value)
                {
                    return;
                }
                
                _value = value;
                
                this.NotifyPropertyChanged("Value");
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
            }
        }
    }
}
