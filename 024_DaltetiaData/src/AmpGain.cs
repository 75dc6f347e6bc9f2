/*
 * Holds one double bound through the Decibels binding types and mirrors it both ways, with a
 * public Value setter so any caller can push a new gain out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpGain :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				this._inboundBinding = (InboundBindingDecibels)value;

				// Assigning a new binding sets the callback on that binding only; the callback on
				// a binding set earlier is not removed here.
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
		private OutboundBindingDecibels _outboundBinding;

		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingDecibels)value; }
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
				// The event fires before Parse, so listeners see the new Value while
				// GarsanixScalarValue is not yet updated by this change.
				this.NotifyPropertyChanged("Value");

				if (this._outboundBinding != null)
				{
					this._outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
				}
			}
		}
	}
}
