/*
 * Keeps one integer read from the device at this entity's object, method and layer numbers.
 * Readings reach the delegate that the InboundBinding setter installs on an
 * InboundBindingScalarConvNone, along with their raw short. Code in the same assembly can also set
 * Value, which notifies listeners and then calls the outbound binding's Parse to refresh
 * GarsanixScalarValue. Unchanged numbers are ignored on both paths.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevVersion (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevVersion : EntityBase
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
                // Only an InboundBindingScalarConvNone is accepted; other binding types fail the
                // cast.
                _inboundBinding = (InboundBindingScalarConvNone)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
				{
                    // An unchanged number leaves the earlier raw short in GarsanixScalarValue even if
                    // the new raw short differs.
                    if (_value != convertedValue) 
					{
                        // Writing the field directly keeps a received number from reaching Parse
                        // and being sent back.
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
                    // Listeners are notified first, so during their handlers GarsanixScalarValue
                    // still holds the previous raw short.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
