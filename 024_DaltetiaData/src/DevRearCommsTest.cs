/*
 * Keeps one boolean mirrored with the device at this entity's object, method and layer numbers.
 * The delegate set in InboundBinding takes the binding's raw short and converted flag. The Value
 * setter sends local changes to the outbound binding's Parse, which writes the raw short to
 * GarsanixScalarValue. Listeners hear of Value only when the flag flips.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevRearCommsTest (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevRearCommsTest : EntityBase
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
                // The value must be an InboundBindingBool, or the cast fails.
                _inboundBinding = (InboundBindingBool)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, bool convertedValue) 
				{
                    // For example, receiving false while false is stored leaves the field, the raw
                    // short and the listeners untouched.
                    if (_value != convertedValue) 
					{
                        // Assigning the field rather than Value keeps a received flag from being
                        // sent back through Parse.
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
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // This runs only after a real change; with no outbound binding the flag stays
                    // local.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
