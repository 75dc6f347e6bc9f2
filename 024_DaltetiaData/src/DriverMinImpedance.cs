/*
 * Keeps one double reading for an object, method and layer address in step with Log-typed bindings
 * in both directions. Converted readings from the inbound binding's callback update the field and
 * GarsanixScalarValue, then notify. Public writes to Value notify first, then pass the value and
 * the address to the outbound binding's Parse, whose callback stores the raw value.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  DriverMinImpedance (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class DriverMinImpedance : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingLog _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingLog _outboundBinding;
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
				_inboundBinding = (InboundBindingLog)value;

				// The callback writes _value directly rather than through Value, so an incoming
				// reading never reaches Parse and is not sent back out.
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
			// Passing null here is allowed, because the Value setter checks for it before calling
			// Parse.
			set { _outboundBinding = (OutboundBindingLog)value; }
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
