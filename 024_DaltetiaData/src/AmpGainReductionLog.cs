/*
 * Holds one byte array passed through without conversion and mirrors it both ways, with
 * GarsanixBinaryValue holding the binary form. The inbound callback stores arrays read in, and
 * assigning Value within this assembly sends the array out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpGainReductionLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpGainReductionLog :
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
					// The same reference, or byte arrays with equal contents in the same order,
					// count as unchanged: no event and no GarsanixBinaryValue update.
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

		/// <summary>
		/// Excluded from both serializers; data contracts carry the array through the Value
		/// property.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private byte[] _value;

		[DataMember]
		public byte[] Value
		{
			get { return this._value; }
			internal set
			{
				// Null handling: null over null is the same reference and returns; an array over
				// null, or null over an array, skips SequenceEqual because of the null checks, so
				// it is stored, announced and passed to Parse.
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
