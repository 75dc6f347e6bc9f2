/*
 * Holds one integer at an object, method and layer address, tied to unconverted inbound and
 * outbound bindings. Device readings enter through a callback attached in the InboundBinding
 * setter. Values set by any caller leave through Parse in the Value setter. Both routes share the
 * field and GarsanixScalarValue.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Daltetia.Data
{
	// ---------------------------------------------------------------------------
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  EqHighShelfFirHideEnableInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfFirHideEnableInput : EntityBase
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

				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (Value == convertedValue) return;
					
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					// The notice comes last, so listeners see both the new value and its raw form.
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
			// The cast accepts null, and the Value setter tests for null before calling Parse, so
			// the entity still works without an outbound binding.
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
