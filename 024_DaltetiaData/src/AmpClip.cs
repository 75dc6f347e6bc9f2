/*
 * Holds one bool bound through the Bool binding types and mirrors it both ways; only this assembly
 * may assign Value, which sends the change out through Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  AmpClip (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class AmpClip :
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

		/// <summary>
		/// The field is excluded from both serializers, so the bool is saved only in data
		/// contracts, through the Value property.
		/// </summary>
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
					// Parse receives the new bool with this entity's object, method, data type and
					// layer numbers, and its callback stores the encoded result in
					// GarsanixScalarValue.
					this._outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
				}
			}
		}

	}
}
