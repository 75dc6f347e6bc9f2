/*
 * Holds one double for an object, method and layer address and connects it to kHz-typed bindings
 * in both directions. Inbound readings update the field and GarsanixScalarValue together before a
 * single change notice. Public writes to Value give the notice first, then send the value, with
 * its address and MethodDataType, to the outbound binding's Parse.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EqHighShelfFrequencyOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfFrequencyOutput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingkHz _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingkHz _outboundBinding;
		/// <summary>
		/// In data-contract serialization the value travels through the Value property, which
		/// carries DataMember, not through this field.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;

		/// <summary>
		/// Gets or sets the InboundBinding property
		/// </summary>
		/// <value></value>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingkHz)value;

				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (Value == convertedValue) return;
					
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// Gets or sets the OutboundBinding property
		/// </summary>
		/// <value></value>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingkHz)value; }
		}

		/// <summary>
		/// Gets or sets the Value property
		/// </summary>
		/// <value></value>
		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				// With exact double comparison NaN never matches, so a NaN write is stored,
				// notified and parsed every time.
				if (Value == value) return;

				_value = value;
				NotifyPropertyChanged("Value");

				if (_outboundBinding != null)
				{
					_outboundBinding.Parse(value,  ObjectNumber,  MethodNumber,  MethodDataType,  LayerNumber,  (garsanixValue) =>  GarsanixScalarValue = garsanixValue);
				}
			}
		}
	}
}
