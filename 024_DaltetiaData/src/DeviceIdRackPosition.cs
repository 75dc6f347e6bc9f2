using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// String entity with a public setter; the debugger line shows it with its object, method and
    /// layer numbers.
    /// </summary>
    [DebuggerDisplay("{Value}  DeviceIdRackPosition (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DeviceIdRackPosition : EntityBase
    {
		#region Fields

		// Using string where original data type is of unknown size - ensure that the
		// corresponding field in WAGO config file is sufficiently sized - size to 
		// maximum conceivable size if unknown.

        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryString _outboundBinding;
        [NonSerialized]
        [IgnoreDataMember]
        private string _value;
		#endregion

		#region Bindable data members of base class

        [DataMember]
        public override InboundBindingBase InboundBinding 
		{
            get { return _inboundBinding; }
            set 
			{
                // Only an InboundBindingBinaryString fits this cast; a null binding throws when
                // the callback is assigned.
                _inboundBinding = (InboundBindingBinaryString)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
				{
                    // If the decoded text is unchanged, the new raw bytes are dropped and
                    // GarsanixBinaryValue keeps the earlier bytes.
                    if (_value != convertedValue) 
					{
                        _value = convertedValue;
                        GarsanixBinaryValue = garsanixValue;
                        NotifyPropertyChanged(nameof(Value));
                    }
                };
            }
        }

        public override OutboundBindingBase OutboundBinding 
		{
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryString)value; }
        }
		#endregion


		[DataMember]
        public string Value
        {
            get { return _value; }
            set {
                if (_value != value) 
				{
                    _value = value;
                    // Listeners run before Parse, so during their handlers GarsanixBinaryValue still
                    // holds the previous encoding.
                    NotifyPropertyChanged(nameof(Value));
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
                }
            }
        }
    }
}
