using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EqHighShelfFirEnableInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfFirEnableInput : EntityBase
	{
		/// <summary>
		/// Boolean control. The outbound binding receives every change made through Value.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBool _outboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private bool _value;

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
				// Needs an InboundBindingBool. Other types throw InvalidCastException.
				_inboundBinding = (InboundBindingBool)value;

				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// An unchanged flag is ignored, so readings from the device raise one event
					// per real change.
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
			set { _outboundBinding = (OutboundBindingBool)value; }
		}

		/// <summary>
		/// Gets or sets the Value property
		/// </summary>
		/// <value></value>
		[DataMember]
		public bool Value
		{
			get { return _value; }
			set
			{
				if (Value == value) return;

				_value = value;
				NotifyPropertyChanged("Value");

				if (_outboundBinding != null)
				{
					// GarsanixScalarValue is updated when the binding reports the raw value.
					// Listeners notified above still see the earlier one.
					_outboundBinding.Parse(value,  ObjectNumber,  MethodNumber,  MethodDataType,  LayerNumber,  (garsanixValue) =>  GarsanixScalarValue = garsanixValue);
				}
			}
		}
	}
}
