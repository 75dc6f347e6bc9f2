/*
 * Holds one text value that the device carries in binary form, and mirrors it both ways. Decoded
 * text arrives through the inbound callback, and assigning Value, which only this assembly can do,
 * encodes it through the outbound binding's Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  Alert (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class Alert :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				// Any binding other than InboundBindingBinaryString fails the cast with
				// InvalidCastException.
				this._inboundBinding = (InboundBindingBinaryString)value;

				// Stores the binary form in GarsanixBinaryValue, not GarsanixScalarValue, since this
				// value is carried as binary.
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// String == compares contents, so equal text in a new string instance counts
					// as unchanged, and null followed by null also returns here.
					if (this._value == convertedValue) return;
					this._value = convertedValue;

					this.GarsanixBinaryValue = garsanixValue;
					this.NotifyPropertyChanged("Value");
				};
			}
		}

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingBinaryString)value; }
		}

		[NonSerialized]
		[IgnoreDataMember]
		private string _value;

		[DataMember]
		public string Value
		{
			get { return this._value; }
			internal set
			{
				// The same content check applies to outgoing text, so reassigning equal text never
				// calls Parse.
				if (this._value == value) return;
				this._value = value;
				this.NotifyPropertyChanged("Value");

				if (this._outboundBinding != null)
				{
					// The encoded result goes back into GarsanixBinaryValue, keeping it in step with
					// the new text.
					this._outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => this.GarsanixBinaryValue = garsanixValue);
				}
			}
		}

	}
}
