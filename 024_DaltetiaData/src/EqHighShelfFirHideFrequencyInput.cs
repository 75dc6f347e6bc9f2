/*
 * Keeps one integer for an object, method and layer address matched with unconverted bindings to
 * and from the device. Inbound readings arrive through a callback and update only local state. Any
 * caller's write to Value notifies listeners, then goes to the outbound binding with the entity's
 * address. Both routes drop a value equal to the current one.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EqHighShelfFirHideFrequencyInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfFirHideFrequencyInput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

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
				_inboundBinding = (InboundBindingScalarConvNone)value;

				// Assigning the callback replaces any callback already on that binding object, so
				// one binding object feeds one entity at a time.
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
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		/// <summary>
		/// Gets or sets the Value property
		/// </summary>
		/// <value></value>
		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				// For example, writing 5 over 5 does nothing, while 5 over 4 notifies and calls
				// Parse.
				if (Value == value) return;

				_value = value;
				NotifyPropertyChanged("Value");

				if (_outboundBinding != null)
				{
					// GarsanixScalarValue follows only once Parse reports the raw value.
					_outboundBinding.Parse(value,  ObjectNumber,  MethodNumber,  MethodDataType,  LayerNumber,  (garsanixValue) =>  GarsanixScalarValue = garsanixValue);
				}
			}
		}
	}
}
