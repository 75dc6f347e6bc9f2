/*
 * Tracks one integer counter at an object, method and layer address, with inbound and outbound
 * bindings that do no conversion. Device readings come in through the inbound callback, and
 * changes go out through Value's internal setter and Parse. Both paths skip a value equal to the
 * current one, so repeated identical readings raise no change notice.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  DspTemperatureCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class DspTemperatureCounter : EntityBase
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

				// GarsanixScalarValue is set only when the converted value differs. A repeat
				// reading with an equal converted value leaves the stored raw value as it was.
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
			internal set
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
