/*
 * Holds a drive level as a double and links it to inbound and outbound percent bindings. Readings
 * from the inbound side land in _value and GarsanixScalarValue together. A value set through the
 * internal Value setter is raised as a change and then given to Parse, which may send back the
 * matching raw short. Changes are detected by exact double equality on both paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace Daltetia.Data
{
    /// <summary> Current fan control output as percent of maximum drive level Dimension: Percent </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  FanDrivePercent (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]    
    public sealed class FanDrivePercent : EntityBase
    {
        // Инбаунд обработка      
        [NonSerialized, IgnoreDataMember]
        private InboundBindingPercent _inboundBinding;

        [DataMember]    
        public override InboundBindingBase InboundBinding    
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingPercent)value;            
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) {
                    // Exact equality treats 0.0 and -0.0 as equal, so a reading that only flips
                    // the sign of zero is dropped.
                    if (_value == convertedValue) return;
                    _value = convertedValue;
                    this.GarsanixScalarValue = garsanixValue;  
                    NotifyPropertyChanged("Value");                     
                };            
            }
        }
    
        // Аутбаунд обработка 
        [NonSerialized, IgnoreDataMember]
        private OutboundBindingPercent _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingPercent)value; }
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
                NotifyPropertyChanged("Value");

                // Parse runs after listeners have been told, so GarsanixScalarValue lags Value
                // during the event. With no outbound binding attached, the call is skipped
                // entirely.
                _outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, (short garsanixValue) => { this.GarsanixScalarValue = garsanixValue; });            }            
        }
    }
}
