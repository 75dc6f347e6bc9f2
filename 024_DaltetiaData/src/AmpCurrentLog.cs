/*
 * Holds one byte array passed through without conversion and mirrors it both ways. Incoming arrays
 * arrive through the inbound callback and are stored in GarsanixBinaryValue, and assigning Value
 * within this assembly sends it out through Parse, whose result also lands in GarsanixBinaryValue.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpCurrentLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpCurrentLog :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryConvNone _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				this._inboundBinding = (InboundBindingBinaryConvNone)value;

				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue || (this._value != null && this._value.SequenceEqual(convertedValue))) return;
					this._value = convertedValue;

					this.GarsanixBinaryValue = garsanixValue;
					this.NotifyPropertyChanged("Value");
				};
			}
		}

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryConvNone _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingBinaryConvNone)value; }
		}

		[NonSerialized]
		[IgnoreDataMember]
		private byte[] _value;

		[DataMember]
		public byte[] Value
		{
			get { return this._value; }
			internal set
			{
				// Example: a stored {1, 2} and a new array {1, 2} count as equal and return early,
				// while {1, 2, 3} is stored, raises the event and goes to Parse; the null checks
				// keep SequenceEqual from being called when either side is null.
				if (this._value == value || (this._value != null && value != null && this._value.SequenceEqual(value))) return;
				this._value = value;
				this.NotifyPropertyChanged("Value");

				if (this._outboundBinding != null)
				{
					this._outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => this.GarsanixBinaryValue = garsanixValue);
				}
			}
		}

	}
}
