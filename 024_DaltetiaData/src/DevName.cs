/*
 * Keeps one string mirrored with the device at this entity's object, method and layer numbers. The
 * inbound binding decodes raw bytes and hands both the bytes and the text to the delegate set in
 * InboundBinding. The Value setter passes local edits to the outbound binding's Parse, whose
 * callback stores the encoded bytes in GarsanixBinaryValue. A change notification is raised only
 * when the text differs.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [DebuggerDisplay("{Value}  DevName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DevName : EntityBase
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
                // Only an InboundBindingBinaryString is accepted; other binding types fail the
                // cast.
                _inboundBinding = (InboundBindingBinaryString)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
				{
                    // String != compares text, so a new string equal to the old one is no change,
                    // while null and an empty string count as different.
                    if (_value != convertedValue) 
					{
                        // The field is written directly, so received text is not run through Parse
                        // and sent back.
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
                    // Parse runs after listeners are notified, so their handlers still see the old
                    // GarsanixBinaryValue.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
                }
            }
        }
    }
}
