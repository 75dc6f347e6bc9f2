/*
 * Keeps one floating-point value linked to the device at this entity's object, method and layer
 * numbers. An InboundBindingLog turns a raw short into a double and passes both to the delegate
 * that the InboundBinding setter installs. Code in this assembly can set Value, which notifies
 * listeners and then calls the outbound binding's Parse to store a raw short in
 * GarsanixScalarValue. Notifications are raised only when the double changes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DriverImpedance (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DriverImpedance : EntityBase
    {
		#region Fields

        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingLog _inboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingLog _outboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private double _value;
		#endregion

		#region Bindable data members of base class

        [DataMember]
        public override InboundBindingBase InboundBinding 
		{
            get { return _inboundBinding; }
            set 
			{
                // Only an InboundBindingLog is accepted; other binding types fail this cast.
                _inboundBinding = (InboundBindingLog)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) 
				{
                    // Doubles are compared exactly, and NaN never equals itself, so each NaN
                    // reading counts as a change and raises a notification.
                    if (_value != convertedValue) 
					{
                        // Writing the field, not Value, keeps an incoming reading from being
                        // parsed and sent back out.
                        _value = convertedValue;
                        GarsanixScalarValue = garsanixValue;
                        NotifyPropertyChanged(nameof(Value));
                    }
                };
            }
        }

        public override OutboundBindingBase OutboundBinding 
		{
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingLog)value; }
        }

		#endregion


		[DataMember]
        public double Value
        {
            get { return _value; }
            // Only code in this assembly can set the value.
            internal set 
			{
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // The callback stores the encoded raw short, and only after a real change.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
