/*
 * Holds one bool that mirrors a device setting addressed by object, method and layer number, and
 * keeps it in step both ways. An inbound binding delivers decoded values through a callback that
 * updates the field, GarsanixScalarValue and the change event, while assigning Value sends the new
 * bool out through the outbound binding's Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AesLinkUp (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AesLinkUp :
		EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return this._inboundBinding; }
			set
			{
				this._inboundBinding = (InboundBindingBool)value;
				// A null binding is kept as null with no callback attached, so nothing flows in
				// until a non-null binding is assigned.
				if (this._inboundBinding == null) return;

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
