/*
 * Keeps one on/off flag shared with the device at this entity's object, method and layer numbers.
 * The delegate installed in the InboundBinding setter receives the raw short and the converted
 * flag from the binding. The Value setter sends local changes through the outbound binding's
 * Parse, which stores the raw short in GarsanixScalarValue. Each path notifies listeners of Value
 * only on a real change.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevPowerOn (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevPowerOn : EntityBase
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
                // The value must be an InboundBindingBool; any other binding type fails this cast.
                _inboundBinding = (InboundBindingBool)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, bool convertedValue) 
				{
                    // Only a flip of the flag counts; a repeat reading with a different raw short
                    // leaves GarsanixScalarValue at the earlier raw value.
                    if (_value != convertedValue) 
					{
                        // Setting the field instead of Value means an incoming flag is not passed
                        // to Parse and echoed to the device.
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
                // Setting true while already true does nothing: there is no notification and no
                // Parse call.
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // The callback is the only place where a local change updates
                    // GarsanixScalarValue.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
