/*
 * Holds one int bound without conversion and keeps it in step with the device both ways. Incoming
 * values arrive through the inbound callback, and Value has a public setter, so any caller can
 * send a change out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpHideBridge (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpHideBridge :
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
				this._inboundBinding = (InboundBindingScalarConvNone)value;

				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// Writing the field directly keeps an incoming value from being sent straight
					// back out through Parse.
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
			set
			{
				// Equal ints return at once, so reassigning the current value neither raises the
				// event nor calls Parse.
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
