using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// String entity whose Value can be changed only from inside this assembly.
    /// </summary>
    [DebuggerDisplay("{Value}  DriverImpedanceName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DriverImpedanceName : EntityBase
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
                // Must be an InboundBindingBinaryString; null throws when the callback is
                // assigned.
                _inboundBinding = (InboundBindingBinaryString)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
				{
                    // Unchanged text leaves the earlier bytes in GarsanixBinaryValue even if the new
                    // bytes differ.
                    if (_value != convertedValue) 
					{
                        _value = convertedValue;
                        // The raw bytes are set before listeners are told.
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
            internal set {
                // Case-sensitive comparison; assigning equal text sends nothing.
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // With no outbound binding attached, the name changes only locally.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
                }
            }
        }
    }
}
