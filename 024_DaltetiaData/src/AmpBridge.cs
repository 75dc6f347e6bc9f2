/*
 * Holds one bool bound through the Bool binding types, with values flowing in by the inbound
 * binding's callback and out by the outbound binding's Parse when Value is publicly set.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpBridge (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpBridge :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;

		/// <summary>
		/// A data contract carries the binding through this property rather than the field, so
		/// reading one back runs this setter and attaches the callback again.
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				this._inboundBinding = (InboundBindingBool)value;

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
		private OutboundBindingBool _outboundBinding;

		/// <summary>
		/// This property has no DataMember, so the outbound binding is left out of data contracts,
		/// and Value changes skip Parse until one is set.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return this._outboundBinding; }
			set { this._outboundBinding = (OutboundBindingBool)value; }
		}

		[NonSerialized]
		[IgnoreDataMember]
		private bool _value;

		[DataMember]
		public bool Value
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
