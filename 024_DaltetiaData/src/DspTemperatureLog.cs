using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  DspTemperatureLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class DspTemperatureLog : EntityBase
	{
		/// <summary>
		/// Binary device value held as a byte array and compared by contents rather than by
		/// reference.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryConvNone _outboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private byte[] _value;

		/// <summary>
		/// Gets or sets the InboundBinding property
		/// </summary>
		/// <value></value>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingBinaryConvNone)value;

				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// The reference check comes first, then the contents. A null current value
					// skips SequenceEqual and always counts as changed.
					if (Value == convertedValue || Value != null && Value.SequenceEqual(convertedValue)) return;
					
					// Keeps the incoming array itself, not a copy, so later in-place edits to it
					// raise no notification.
					_value = convertedValue;
					GarsanixBinaryValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// Gets or sets the OutboundBinding property
		/// </summary>
		/// <value></value>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
		}

		/// <summary>
		/// Gets or sets the Value property
		/// </summary>
		/// <value></value>
		[DataMember]
		public byte[] Value
		{
			get { return _value; }
			internal set
			{
				// A null and a non-null array count as different.
				if (Value == value || Value != null && value != null && Value.SequenceEqual(value)) return;

				_value = value;
				NotifyPropertyChanged("Value");

				if (_outboundBinding != null)
				{
					// The raw value comes back through GarsanixBinaryValue, not GarsanixScalarValue.
					_outboundBinding.Parse(value,  ObjectNumber,  MethodNumber,  MethodDataType,  LayerNumber,  (garsanixValue) =>  GarsanixBinaryValue = garsanixValue);
				}
			}
		}
	}
}
