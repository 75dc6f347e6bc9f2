/*
 * Holds one int, bound without conversion, and keeps it in step with the device in both directions
 * through an inbound callback and an outbound Parse call.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AlarmDisableLevel (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AlarmDisableLevel :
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
					// Same value as stored means no event, and GarsanixScalarValue is left unchanged.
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
			// Only code in the same assembly can set it. Example: changing 2 to 4 stores 4, raises
			// the Value event, then hands 4 with the object, method, data type and layer numbers
			// to Parse, whose callback stores the result in GarsanixScalarValue; assigning 4 again
			// returns at once, with no event and no Parse.
			internal set
			{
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
