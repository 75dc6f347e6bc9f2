/*
 * Holds one double bound through the Decibels binding types and mirrors it both ways. Incoming
 * values reach the field through the inbound callback, and assigning Value within this assembly
 * sends it out through the outbound binding.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpCurrentGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpCurrentGainReduction :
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

				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A repeated decibel value returns here with no event.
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

		/// <summary>
		/// The cast rejects any type other than OutboundBindingDecibels with InvalidCastException;
		/// null is allowed and makes the Value setter skip Parse. Without DataMember, the binding
		/// is not part of data contracts.
		/// </summary>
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
