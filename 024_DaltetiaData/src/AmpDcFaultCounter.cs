/*
 * Holds one int count, bound without conversion, and keeps it in step with the device in both
 * directions: the inbound callback stores incoming counts, and assignments to Value from within
 * this assembly go out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpDcFaultCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpDcFaultCounter :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				// Only an InboundBindingScalarConvNone passes this cast.
				this._inboundBinding = (InboundBindingScalarConvNone)value;

				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A repeated count raises no event and leaves GarsanixScalarValue unchanged.
					if (this._value == convertedValue) return;
					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;
					this.NotifyPropertyChanged("Value");
				};
			}
		}

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

		[DataMember]
		public int Value
		{
			get { return this._value; }
			internal set
			{
				// Example: moving from 0 to 1 stores 1, raises the Value event and calls Parse,
				// whose callback writes GarsanixScalarValue; a second assignment of 1 returns here
				// with no event and no Parse.
				if (this._value == value) return;
				this._value = value;
				this.NotifyPropertyChanged("Value");

				if (this._outboundBinding != null)
				{
					this._outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
				}
			}
		}

	}
}
