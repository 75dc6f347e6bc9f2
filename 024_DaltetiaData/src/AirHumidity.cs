/*
 * Holds one double bound through the Percent binding types and keeps it in step both ways. Values
 * decoded by the inbound binding arrive through a callback, and assigning Value publicly sends the
 * new number out through the outbound binding's Parse, whose result lands in GarsanixScalarValue.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AirHumidity (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AirHumidity :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingPercent _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				this._inboundBinding = (InboundBindingPercent)value;

				// The callback writes the field directly instead of going through Value, so a
				// number read in is never sent back out through Parse.
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;
					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;
					this.NotifyPropertyChanged("Value");
				};
			}
		}

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingPercent _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingPercent)value; }
		}

		[NonSerialized]
		[IgnoreDataMember]
		private double _value;

		[DataMember]
		public double Value
		{
			get { return this._value; }
			set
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
