using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// Byte-array entity, read-only outside this assembly; the array is stored as given, not
    /// copied.
    /// </summary>
    [DebuggerDisplay("{Value}  DriverImpedanceLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DriverImpedanceLog : EntityBase
    {
		#region Fields

		// Using byte[] where original data type is of unknown size - ensure that the
		// corresponding field in WAGO config file is sufficiently sized - size to 
		// maximum conceivable size if unknown.

        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private byte[] _value;
		#endregion

		#region Bindable data members of base class

        [DataMember]
        public override InboundBindingBase InboundBinding 
		{
            get { return _inboundBinding; }
            set 
			{
                // Only an InboundBindingBinaryConvNone is accepted; null throws when the callback
                // is assigned.
                _inboundBinding = (InboundBindingBinaryConvNone)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, byte[] convertedValue) 
				{
                    // Same reference means no change; when no array is held yet, any new array is
                    // accepted. A separate {1,2} replacing {1,2} is not a change. A null reading
                    // while an array is held makes SequenceEqual throw ArgumentNullException.
                    if (_value != convertedValue && (_value == null || !_value.SequenceEqual(convertedValue))) 
					{
                        _value = convertedValue;
                        // Both arrays are kept by reference, so later edits to them change what is
                        // held without any notification.
                        GarsanixBinaryValue = garsanixValue;
                        NotifyPropertyChanged(nameof(Value));
                    }
                };
            }
        }

        public override OutboundBindingBase OutboundBinding 
		{
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
        }
		#endregion


		[DataMember]
        public byte[] Value
        {
            get { return _value; }
            internal set {
                // Same test as for incoming data: equal content is ignored; null and an array
                // count as different.
                if (_value != value && (_value == null || value == null || !_value.SequenceEqual(value))) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
                }
            }
        }
    }
}
