/*
 * Holds one bool bound through the Bool binding types and keeps it in step both ways. The inbound
 * callback records decoded values, and the public Value setter sends changes out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AllowDanteOuts (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AllowDanteOuts :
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
				// The binding must not be null, since its callback property is set right after the
				// cast.
				this._inboundBinding = (InboundBindingBool)value;

				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A repeated bool stops here, leaving the field, GarsanixScalarValue and
					// listeners untouched.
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
			set
			{
				if (this._value == value) return;
				this._value = value;
				// Listeners run before Parse is called, so during the event GarsanixScalarValue
				// still holds its value from before this change.
				this.NotifyPropertyChanged("Value");

				if (this._outboundBinding != null)
				{
					this._outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
				}
			}
		}
	}
}
