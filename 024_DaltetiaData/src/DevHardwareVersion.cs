/*
 * Keeps one integer that is read from and written to the device at the object, method and layer
 * numbers held by EntityBase. Readings arrive through the delegate that the InboundBinding setter
 * installs on the binding. Local changes go through the Value setter to the outbound binding's
 * Parse, which writes the raw short back into GarsanixScalarValue. Either path raises a Value
 * notification only when the number actually changes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevHardwareVersion (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevHardwareVersion : EntityBase
    {
		#region Fields

        /// <summary>
        /// Bindings and value are kept out of field serialization; the data-member properties carry
        /// them instead.
        /// </summary>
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
                // The value must be an InboundBindingScalarConvNone, or this cast fails.
                _inboundBinding = (InboundBindingScalarConvNone)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
				{
                    if (_value != convertedValue) 
					{
                        // Writing the field rather than Value keeps a received reading from going
                        // to Parse and back out.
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
            // Only code in this assembly can set the value.
            internal set 
			{
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
