using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Relative slope amplification ratio Dimension: Relative </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EqLowShelfSlopeOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class EqLowShelfSlopeOutput : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingDecibels _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                // Any binding other than InboundBindingDecibels throws InvalidCastException here,
                // and each assignment attaches a fresh handler to the new binding.
                _inboundBinding = (InboundBindingDecibels)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) {
                    // This is an exact double comparison, so an unchanged reading raises no event
                    // and keeps the old GarsanixScalarValue. NaN never equals itself, so a NaN
                    // reading always notifies.
                    if (_value == convertedValue) return;
                    // Writing the field rather than Value keeps a device reading from being sent
                    // back through Parse.
                    _value = convertedValue;
                    this.GarsanixScalarValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingDecibels _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingDecibels)value; }
        }    
   
    
        [NonSerialized, IgnoreDataMember]
        private double _value;
        [DataMember]    
        public double Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                NotifyPropertyChanged("Value");

                // Without an outbound binding the change stays local, and GarsanixScalarValue moves
                // only when Parse calls back.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
