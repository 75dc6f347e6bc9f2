/*
 * Each class wraps one shelf EQ parameter as a value plus a pair of device bindings. The inbound
 * binding delivers a reading through a callback that updates the stored value and
 * GarsanixScalarValue and raises PropertyChanged. Setting Value raises PropertyChanged and hands
 * the value to the outbound binding, whose callback records the device scalar. Frequencies use the
 * kHz bindings and hold a double, gains and slopes use the decibel bindings and hold a double, and
 * hide flags use the unconverted scalar bindings and hold an int.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
	// Low shelf (input and output) and high shelf (output) EQ entities; each group holds one
	// frequency, gain and slope value and their hide flags.

	/// <summary>Shelf frequency, converted by the kHz binding pair like EqHighShelfFrequencyOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfFrequencyInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfFrequencyInput : EntityBase
	{
		/// <summary>
		/// [NonSerialized] drops all three fields from [Serializable] formatting. Of this class's
		/// own members, only the InboundBinding and Value properties are data members.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingkHz _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingkHz _outboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;

		/// <summary>
		/// As a data member, this setter also runs during deserialization, which is what reattaches
		/// the device callback to a restored binding.
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// A binding of another type throws InvalidCastException here. A null binding
				// passes the cast and then throws NullReferenceException on the callback
				// assignment.
				_inboundBinding = (InboundBindingkHz)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// Equality is exact: a reading that converts to the value already held is
					// dropped whole, so GarsanixScalarValue keeps its old scalar even if the new
					// one differs.
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					// Raised only after both fields are updated, so a listener sees Value and
					// GarsanixScalarValue from the same reading.
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingkHz)value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf frequency, converted by the kHz binding pair like EqHighShelfFrequencyOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfFrequencyOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfFrequencyOutput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingkHz _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingkHz _outboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingkHz)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// Not a data member, so a deserialized entity has no outbound binding until one is
		/// assigned, and Value then changes locally without sending.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingkHz)value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				// Setting the value already held, for example 1000 over 1000, returns here with no
				// PropertyChanged and no call to Parse.
				if (_value == value) return;
				_value = value;
				// Raised before Parse, so listeners see the new value even with no outbound
				// binding. If Parse throws, the field and the event have already changed.
				NotifyPropertyChanged("Value");
				// Parse receives the value with this entity's object, method, data type and layer
				// numbers; the lambda stores the device scalar whenever Parse calls it.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf gain or slope, converted by the decibel binding pair like EqLowShelfSlopeOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfGainInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfGainInput : EntityBase
	{
		/// <summary>
		/// These are decibel bindings, not the kHz pair of the frequency entities, so passing a kHz
		/// binding to either setter fails the cast.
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// ReceiveConvertedValue is assigned, not added to, so any delegate the binding
				// held before is replaced by this entity's callback.
				_inboundBinding = (InboundBindingDecibels)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		/// <summary>
		/// Being a data member, a deserialized gain goes through this setter and so raises
		/// PropertyChanged like an edit.
		/// </summary>
		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				// Equal decibel values return early: -6.0 set over -6.0 neither notifies nor
				// sends.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf gain or slope, converted by the decibel binding pair like EqLowShelfSlopeOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfGainOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfGainOutput : EntityBase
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingDecibels)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A device reading equal to the held gain, for example 3.0 when 3.0 is held,
					// leaves both fields unchanged and raises nothing.
					if (_value == convertedValue) return;
					_value = convertedValue;
					// GarsanixScalarValue is written only on a real change, so it reflects the
					// scalar of the last reading that changed the value.
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// The getter hands back the typed field as the base type. The setter accepts null but
		/// throws InvalidCastException for any other binding class.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				// The send is skipped while no outbound binding is set; the value and
				// PropertyChanged still change.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf gain or slope, converted by the decibel binding pair like EqLowShelfSlopeOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqHighShelfGainOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfGainOutput : EntityBase
	{
		/// <summary>
		/// The inbound field is set only through the InboundBinding setter, which is also where its
		/// callback is attached.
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingDecibels)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// This property has no [DataMember], unlike InboundBinding, so the outbound side is never
		/// part of the serialized entity.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			// Readers of Value cannot tell whether it last came from a reading or a set.
			// GarsanixScalarValue is updated by the inbound callback and, when Parse calls the
			// lambda, by the outbound side.
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				// The lambda captures this entity, so the scalar lands here whenever Parse calls
				// it.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf gain or slope, converted by the decibel binding pair like EqLowShelfSlopeOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfSlopeInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfSlopeInput : EntityBase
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
		/// Deserialization sets this property from the stored binding. With a null stored binding,
		/// the setter throws on the callback assignment.
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingDecibels)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// Slope readings compare exactly as doubles, so any difference in the
					// converted value, however small, counts as a change.
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			// Null is accepted here and simply turns off the send in Value.
			set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				// This returns before notifying or sending when the slope is unchanged, so
				// repeated sets of the same value do nothing.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf gain or slope, converted by the decibel binding pair like EqLowShelfSlopeOutput.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqHighShelfSlopeOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfSlopeOutput : EntityBase
	{
		/// <summary>
		/// The fields are typed as the decibel classes, so the callbacks and Parse calls use those
		/// bindings without casting again.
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingDecibels)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					// The scalar is stored before notifying, so handlers of the "Value" change
					// read the new scalar too.
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// This must be set before Value for a change to reach the device. Values set earlier are
		/// not resent when a binding is assigned later.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		[DataMember]
		public double Value
		{
			get { return _value; }
			set
			{
				// Setting 2 and then 2 again sends once; setting 2 and then 3 sends twice, each
				// time after PropertyChanged.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfHideFrequencyInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfHideFrequencyInput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		/// <summary>
		/// The value is an int rather than a double, so it starts at 0, and a first reading of 0
		/// raises no event and leaves GarsanixScalarValue as it was.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// The unconverted binding's value is stored as it arrives, with the same exact
					// check as the converted entities.
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				// A hide flag set here goes to the device the same way as a converted value,
				// through Parse with this entity's addressing.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfHideFrequencyOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfHideFrequencyOutput : EntityBase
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
		/// Like every InboundBinding here, this is a data member whose setter rebuilds the callback
		/// on deserialization; a binding of any other class fails the cast.
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// The cast is to the unconverted scalar class, and the int delivered by it is
				// compared and stored directly.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				// Setting 1 when 1 is held returns here; toggling 0 to 1 notifies and then sends
				// 1.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfHideGainInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfHideGainInput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		/// <summary>
		/// One field holds the flag for both directions; only the Value setter passes it to Parse.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A reading of 1 over a held 0 stores 1 and its scalar, then raises "Value"; a
					// second reading of 1 does nothing.
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				// Unchanged flags return here without reaching the outbound binding.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfHideGainOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfHideGainOutput : EntityBase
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// The cast accepts only the unconverted scalar binding, so a kHz or decibel
				// binding throws here.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				// Equal flags return early, so no PropertyChanged is raised and Parse is not
				// called.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				// The scalar lambda runs only when Parse invokes it; until then
				// GarsanixScalarValue keeps its previous scalar.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfHideSlopeInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfHideSlopeInput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		/// <summary>
		/// This field is skipped by [Serializable] formatting; the data contract carries the flag
		/// only through Value.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// This uses the same exact check as the other hide flags; an int compares
					// without rounding concerns.
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		/// <summary>
		/// Deserializing this member runs the setter, so a restored flag raises PropertyChanged and
		/// is sent if an outbound binding is already set.
		/// </summary>
		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqLowShelfHideSlopeOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqLowShelfHideSlopeOutput : EntityBase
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// Assigning a new binding replaces the previous reference, and the callback is
				// attached to the new one only.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// This is a plain get and set; unlike the inbound binding, nothing is wired when it is
		/// assigned.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				// Toggling back and forth, 0 to 1 to 0, sends twice and raises two changes.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqHighShelfHideFrequencyOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfHideFrequencyOutput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		/// <summary>
		/// This is the flag for the high shelf frequency, handled the same way as the low shelf
		/// flags with its own binding pair.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// Each deserialization or assignment wires a fresh callback closing over this
				// entity.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				// With an outbound binding set, each distinct value reaches Parse once per set.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqHighShelfHideGainOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfHideGainOutput : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		/// <summary>
		/// The flag stays 0 until a reading or a set changes it.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// Readings equal to the held flag are ignored, including the scalar they
					// carry.
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					NotifyPropertyChanged("Value");
				};
			}
		}

		/// <summary>
		/// Setting a decibel or kHz binding here throws InvalidCastException.
		/// </summary>
		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				// Equal flags return early; a change notifies, then sends through the outbound
				// binding if one is set.
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}

	/// <summary>Shelf hide flag: an int carried unconverted, like the Bell hide entities.</summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[DebuggerDisplay("{Value}  EqHighShelfHideSlopeOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class EqHighShelfHideSlopeOutput : EntityBase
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

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get { return _inboundBinding; }
			set
			{
				// This throws InvalidCastException for any binding other than the unconverted
				// scalar kind; null passes the cast and fails on the callback assignment.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// A device reading writes the field, not Value, so it is never sent back.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue) return;
					_value = convertedValue;
					GarsanixScalarValue = garsanixValue;
					// Raised only for a changed flag, after the device scalar is stored.
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding
		{
			get { return _outboundBinding; }
			set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		[DataMember]
		public int Value
		{
			get { return _value; }
			set
			{
				if (_value == value) return;
				_value = value;
				NotifyPropertyChanged("Value");
				// This sends the new flag with this entity's object, method, data type and layer
				// numbers; the scalar Parse reports replaces GarsanixScalarValue.
				_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
}
