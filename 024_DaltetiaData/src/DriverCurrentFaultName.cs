using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    /// <summary>
    /// String entity whose Value can be changed only from inside this assembly.
    /// </summary>
    [DebuggerDisplay("{Value}  DriverCurrentFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract( Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class DriverCurrentFaultName : EntityBase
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
                // Only an InboundBindingBinaryString is accepted; any other type throws
                // InvalidCastException.
                _inboundBinding = (InboundBindingBinaryString)value;

                // Associate the conversion function
                _inboundBinding.ReceiveConvertedValue = delegate(byte[] garsanixValue, string convertedValue) 
				{
                    // Ordinal, case-sensitive comparison: text that differs only in letter case
                    // still counts as a change.
                    if (_value != convertedValue) 
					{
                        _value = convertedValue;
                        // The raw bytes are set before listeners are told, so both values are in
                        // step inside handlers.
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
                // Equal text returns early; null and "" are treated as different values.
                if (_value != value) 
				{
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                    // Parse runs after the notification, so handlers still see the previous
                    // GarsanixBinaryValue.
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
                }
            }
        }
    }
}
