using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  DriverProtect (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class DriverProtect : EntityBase
	{
		/// <summary>
		/// Double-valued device reading addressed by object, method and layer numbers.
		/// </summary>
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
				// Only an InboundBindingDecibels fits here. Any other type throws
				// InvalidCastException, and null passes the cast but throws on the next line.
				_inboundBinding = (InboundBindingDecibels)value;

				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (Value == convertedValue) return;
					
					// The field is set before notifying so listeners read the new value.
					// GarsanixScalarValue keeps the raw value the reading came with.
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
			// Internal, so outside this assembly this value is read-only.
			internal set
			{
				if (Value == value) return;

				_value = value;
				// Listeners run before Parse, so they still see the previous GarsanixScalarValue.
				NotifyPropertyChanged("Value");

				if (_outboundBinding != null)
				{
					_outboundBinding.Parse(value,  ObjectNumber,  MethodNumber,  MethodDataType,  LayerNumber,  (garsanixValue) =>  GarsanixScalarValue = garsanixValue);
				}
			}
		}
	}
}
