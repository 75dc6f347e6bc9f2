/*
 * Keeps one boolean linked to the device at this entity's object, method and layer numbers. An
 * InboundBindingBool feeds readings to the delegate that the InboundBinding setter installs. Local
 * writes through the Value setter go to the outbound binding's Parse, and its callback keeps the
 * resulting raw short in GarsanixScalarValue. Both paths notify only when the flag actually
 * changes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevSecure (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevSecure : EntityBase
    {
		#region Fields

        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBool _inboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBool _outboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private bool _value;
		#endregion

		#region Bindable data members of base class

        [DataMember]
        public override InboundBindingBase InboundBinding 
		{
            get { return _inboundBinding; }
            set 
			{
                // Only an InboundBindingBool passes this cast; other binding types fail it.
                _inboundBinding = (InboundBindingBool)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, bool convertedValue) 
				{
                    // A repeated state is ignored even if its raw short differs, so
                    // GarsanixScalarValue keeps the earlier raw value.
                    if (_value != convertedValue) 
					{
                        // Writing the field, not Value, keeps an incoming state from running Parse
                        // and going back to the device.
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
            set { _outboundBinding = (OutboundBindingBool)value; }
        }

		#endregion


		[DataMember]
        public bool Value
        {
            get { return _value; }
            set 
			{
                // A write equal to the current flag is dropped before any notification or Parse
                // call.
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // Listeners have already been notified, so during their handlers
                    // GarsanixScalarValue still holds the earlier raw short.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
