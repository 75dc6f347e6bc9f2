/*
 * Holds one double for an object, method and layer address and links it to Decibels-typed bindings
 * in both directions. The inbound callback receives a converted value together with its raw
 * counterpart and stores both. Public writes to Value notify listeners, then ask the outbound
 * binding to parse the value, and the binding hands back the raw form.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EqHighShelfFirGainInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfFirGainInput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingDecibels _outboundBinding;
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
				// Setting a binding that is not an InboundBindingDecibels makes this cast throw
				// InvalidCastException.
				_inboundBinding = (InboundBindingDecibels)value;

				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A repeat reading equal to the current value returns early, so
					// GarsanixScalarValue stays unchanged even if its raw value differs.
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
			set { _outboundBinding = (OutboundBindingDecibels)value; }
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
