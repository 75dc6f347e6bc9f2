/*
 * Keeps one integer synchronized with the device at this entity's object, method and layer
 * numbers. Readings come in through the delegate that the InboundBinding setter attaches to an
 * InboundBindingScalarConvNone. Local changes in the Value setter are sent to the outbound
 * binding's Parse, whose callback fills GarsanixScalarValue. A Value notification is raised only
 * on an actual change.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevSetDefaults (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevSetDefaults : EntityBase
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
                // The value must be an InboundBindingScalarConvNone; other types fail this cast.
                _inboundBinding = (InboundBindingScalarConvNone)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
				{
                    // For example, with 0 stored, receiving 1 stores 1, records its raw short and
                    // notifies; receiving 1 again does nothing.
                    if (_value != convertedValue) 
					{
                        // Setting the field bypasses the Value setter, so a received number is not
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
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }

		#endregion


		[DataMember]
        public int Value
        {
            get { return _value; }
            set 
			{
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // The callback writes the raw short only after a real change; without an
                    // outbound binding it is never called.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
                }
            }
        }
    }
}
