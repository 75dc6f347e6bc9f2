/*
 * Keeps one floating-point value linked to the device at this entity's object, method and layer
 * numbers. An InboundBindingLog delivers a raw short and its converted double to the delegate set
 * in InboundBinding. The public Value setter sends changes to the outbound binding's Parse, which
 * writes the raw short to GarsanixScalarValue. Both paths notify only when the double differs.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DriverMaxImpedance (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DriverMaxImpedance : EntityBase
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
                // Only an InboundBindingLog is accepted; other binding types fail the cast.
                _inboundBinding = (InboundBindingLog)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, double convertedValue) 
				{
                    // Comparison is exact, so a tiny rounding difference in the converted double
                    // still counts as a change.
                    if (_value != convertedValue) 
					{
                        // The field is set directly, so a received value is not parsed and sent
                        // back.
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
            set 
			{
                // For example, 0.1 + 0.2 differs from 0.3 as a double, so setting one after the
                // other notifies and calls Parse.
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // Listeners have already run, so during their handlers GarsanixScalarValue
                    // still holds the previous raw short.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
