/*
 * Keeps one string exchanged with the device at this entity's object, method and layer numbers. An
 * InboundBindingBinaryString decodes raw bytes and passes both forms to the delegate set in
 * InboundBinding. The Value setter sends edits to the outbound binding's Parse, whose callback
 * stores the encoded bytes in GarsanixBinaryValue. Unlike the other entities here, this inbound
 * setter accepts null and then installs no delegate.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DeviceIdRackLocation (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DeviceIdRackLocation : EntityBase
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
                // Any non-null value must be an InboundBindingBinaryString, or this cast fails.
                _inboundBinding = (InboundBindingBinaryString)value;
                // Assigning null leaves the field empty and skips the delegate setup.
                if (_inboundBinding == null)
                    return;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
				{
                    // String != compares text, so equal text held in a different string instance
                    // counts as no change.
                    if (_value != convertedValue) 
					{
                        // The field is written directly, so received text is not parsed and sent
                        // back to the device.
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
                    NotifyPropertyChanged(nameof(Value));
                    // This runs after listeners are notified, so they still see the previous
                    // bytes.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
                }
            }
        }
    }
}
