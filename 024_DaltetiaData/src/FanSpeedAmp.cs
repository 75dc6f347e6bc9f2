/*
 * Holds a double level tied to log-type inbound and outbound bindings. The inbound delegate,
 * installed whenever InboundBinding is assigned, copies each differing converted reading and its
 * raw short into this entity and raises a Value change. Writes through the internal Value setter
 * take the other direction: they raise the change and then ask the outbound binding to parse the
 * double, which may report a raw short back.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Relative increase in speed, expressed in dB Dimension: dBAmp </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FanSpeedAmp (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FanSpeedAmp : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingLog _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                // Assigning a null binding passes the cast and then throws NullReferenceException
                // on the next line; any other binding type throws InvalidCastException.
                _inboundBinding = (InboundBindingLog)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) {
                    // Equality is exact, so two readings that differ only in the last bit of the
                    // double both count as changes.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    this.GarsanixScalarValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingLog _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingLog)value; }
        }    
   
    
        [NonSerialized, IgnoreDataMember]
        private double _value;
        [DataMember]    
        public double Value
        {
            get { return _value; }
            internal set
            {
                if (_value == value) return;
                _value = value;
                // The event fires before Parse, and GarsanixScalarValue is updated only if Parse
                // calls back.
                NotifyPropertyChanged("Value");

                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
