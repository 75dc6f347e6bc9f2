/*
 * Holds one double bound through the Amps binding types and keeps it in step with the device both
 * ways: decoded values come in through the inbound callback, and assignments to Value, allowed
 * only within this assembly, go out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpCurrent (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpCurrent :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingAmps _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				this._inboundBinding = (InboundBindingAmps)value;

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
		private OutboundBindingAmps _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingAmps)value; }
		}

		[NonSerialized]
		[IgnoreDataMember]
		private double _value;

		[DataMember]
		public double Value
		{
			get { return this._value; }
			internal set
			{
				// Doubles compare exactly here, so 1.0 and 1.0000001 count as different; NaN never
				// equals itself, so assigning NaN twice raises the event and calls Parse both
				// times.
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
