/*
 * Holds one double temperature reading, addressed by object, method and layer numbers, and kept in
 * step through a TempDegrees-typed pair of inbound and outbound bindings. Incoming converted
 * readings update the field without being sent back out. Writes from inside the assembly notify
 * listeners and then go to Parse.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  DspTemperature (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class DspTemperature : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingTempDegrees _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingTempDegrees _outboundBinding;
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
				_inboundBinding = (InboundBindingTempDegrees)value;

				// Nothing detaches this callback from a binding set earlier, so that older binding
				// can still update this entity if it keeps delivering readings.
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
			set { _outboundBinding = (OutboundBindingTempDegrees)value; }
		}

		/// <summary>
		/// Gets or sets the Value property
		/// </summary>
		/// <value></value>
		[DataMember]
		public double Value
		{
			get { return _value; }
			internal set
			{
				// Equality is exact: writing 21.5 over 21.5 gives no second notice, but 21.500001
				// over 21.5 does.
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
