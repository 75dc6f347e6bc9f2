/*
 * Keeps one integer exchanged with the device at this entity's object, method and layer numbers.
 * Incoming values reach the delegate that the InboundBinding setter attaches to an
 * InboundBindingScalarConvNone. Outgoing values leave through the Value setter, which calls the
 * outbound binding's Parse and takes back the raw short in GarsanixScalarValue. Repeated identical
 * values raise no notification on either path.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevPresetNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevPresetNumber : EntityBase
    {
		#region Fields

        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private int _value;
		#endregion

		#region Bindable data members of base class

        [DataMember]
        public override InboundBindingBase InboundBinding 
		{
            get { return _inboundBinding; }
            set 
			{
                // Only an InboundBindingScalarConvNone is accepted; other types fail the cast.
                _inboundBinding = (InboundBindingScalarConvNone)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
				{
                    // For example, if the stored value is 3 and 3 arrives, nothing changes; if 4
                    // arrives, the field, the raw short and the notification are all updated.
                    if (_value != convertedValue) 
					{
                        // The field is assigned directly so a received number does not go out
                        // again through Parse.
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
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }

		#endregion


		[DataMember]
        public int Value
        {
            get { return _value; }
            // The setter is public, so any caller can push a new number toward the device.
            set 
			{
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // If no outbound binding is attached, the change stays local and
                    // GarsanixScalarValue is not updated.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
