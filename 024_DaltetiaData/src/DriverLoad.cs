/*
 * Keeps one integer selection shared with the device at this entity's object, method and layer
 * numbers. An InboundBindingEnumSelect hands the delegate installed in InboundBinding a raw short
 * and the selected integer. The public Value setter sends changes through the outbound binding's
 * Parse, whose callback stores the raw short in GarsanixScalarValue. Equal values are ignored on
 * both paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DriverLoad (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DriverLoad : EntityBase
    {
		#region Fields

        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingEnumSelect _inboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingEnumSelect _outboundBinding;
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
                // The value must be an InboundBindingEnumSelect, or this cast fails.
                _inboundBinding = (InboundBindingEnumSelect)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
				{
                    // For example, with 2 stored, receiving 2 changes nothing, not even
                    // GarsanixScalarValue, even when its raw short differs.
                    if (_value != convertedValue) 
					{
                        // Writing the field instead of Value keeps a received selection from
                        // running Parse and going back to the device.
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
            set { _outboundBinding = (OutboundBindingEnumSelect)value; }
        }

		#endregion


		[DataMember]
        public int Value
        {
            get { return _value; }
            // The setter is public, so any caller can change the selection.
            set 
			{
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // Listeners are notified before Parse, so during their handlers
                    // GarsanixScalarValue is still the previous raw short.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
