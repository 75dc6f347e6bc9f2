/*
 * Holds one double bound through the TempDegrees binding types and mirrors it in both directions.
 * The inbound callback stores decoded values and raises the change event, while the public Value
 * setter sends new values out through the outbound binding.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AirTemperature (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AirTemperature :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingTempDegrees _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				// The cast throws InvalidCastException for any other binding type, and a null
				// binding cannot be accepted because a callback is attached on the next line.
				this._inboundBinding = (InboundBindingTempDegrees)value;

				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;
					this._value = convertedValue;

					// The field and GarsanixScalarValue are both updated before the event, so
					// listeners see them in step.
					this.GarsanixScalarValue = garsanixValue;
					this.NotifyPropertyChanged("Value");
				};
			}
		}

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingTempDegrees _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingTempDegrees)value; }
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
