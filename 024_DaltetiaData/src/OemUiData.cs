/*
 * Sixteen sealed EntityBase subclasses follow one pattern: each keeps a single typed value (a byte
 * array, double, int or bool) tied to an inbound and an outbound binding of one fixed concrete
 * type. Setting InboundBinding casts the binding and installs a callback. When the binding
 * delivers a raw and a converted value, a converted value that differs from the stored one is
 * kept, the raw value is written to the base class, and a Value change is raised. Setting Value
 * runs the reverse path: compare, store, notify, then pass the value with ObjectNumber,
 * MethodNumber, MethodDataType and LayerNumber to the outbound binding's Parse, whose callback
 * writes back the raw value. Bindings and values are not stored as fields, so data contract
 * serialization works through the properties.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;

namespace Daltetia.Data
{
	#region OemUiData ==================================================

	/// <summary>
	/// The only class here with an array value. Its raw value goes to GarsanixBinaryValue rather
	/// than GarsanixScalarValue, and both equality checks compare contents, because == on arrays
	/// compares references only.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OemUiData (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OemUiData : EntityBase
	{
		#region Private Data -----------------------------------------

		/// <summary>
		/// These fields carry both [NonSerialized] and [IgnoreDataMember], so neither binary nor
		/// data contract serialization stores them directly. The [DataMember] properties below
		/// carry the state instead, which means deserializing runs their setters with all their
		/// side effects.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryConvNone _outboundBinding;

		/// <summary>
		/// Starts null, so the first non-null array from either path passes the equality check and
		/// is stored.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private byte[] _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				// A binding of another type makes this cast throw InvalidCastException. Null
				// passes the cast, but the next line then throws NullReferenceException, so a
				// non-null InboundBindingBinaryConvNone is required.
				_inboundBinding = (InboundBindingBinaryConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new PassthruBinaryValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					// Compare by reference first, which also covers both being null, then by
					// content. An array with identical bytes from the device is dropped, so
					// listeners are not told of a change and GarsanixBinaryValue keeps its earlier
					// raw value.
					if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
						return;

					_value = convertedValue;
					// The raw value is written before the notification, so a listener reacting to
					// Value already reads the matching GarsanixBinaryValue. The Value setter below
					// does the reverse: it notifies first and receives its raw value afterwards.
					this.GarsanixBinaryValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		/// <summary>
		/// Only stores the reference, with no callback wired here, because the Value setter passes
		/// its own callback to Parse on every call. Null casts without error and is accepted.
		/// </summary>
		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingBinaryConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		/// <summary>
		/// Because _value is not serialized, a data contract deserializer restores it through this
		/// setter. The comparison, the notification and any outbound Parse therefore run at that
		/// time as well.
		/// </summary>
		[DataMember]
		public byte[] Value
		{
			get => this._value;
			set
			{
				// The extra null test on value keeps SequenceEqual from receiving a null argument,
				// so setting null over an array skips the content check and stores null. In-place
				// edits are not detected: set Value = a, change a[0], then set Value = a again,
				// and the reference test returns early with no notification and no Parse. Assign a
				// new array to push a change.
				if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
					return;

				// The field keeps the caller's array itself, not a copy, so the caller and this
				// entity share one instance.
				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				// With no outbound binding, the value changes locally only. GarsanixBinaryValue is
				// updated only when the binding invokes the callback, not here.
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixBinaryValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputDelayTime ==================================================

	/// <summary>
	/// A double value paired with InboundBindingLog and OutboundBindingLog. OutputOemDelay and
	/// Power use the same layout.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputDelayTime (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputDelayTime : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingLog _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingLog _outboundBinding;

		/// <summary>
		/// Starts at 0.0, so an inbound 0.0 arriving first is dropped and leaves
		/// GarsanixScalarValue as it was.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				// Requires a non-null InboundBindingLog. Another binding type throws
				// InvalidCastException here, and null throws NullReferenceException on the next
				// line.
				_inboundBinding = (InboundBindingLog)value;
				_inboundBinding.ReceiveConvertedValue = new DoubleValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					// Exact double comparison: any difference in converted value, however small,
					// is stored and notified. The same converted value from a different raw value
					// leaves GarsanixScalarValue unchanged.
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					// As in OemUiData, the raw value is set before the notification, so listeners
					// see a matching pair.
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		/// <summary>
		/// Stores the reference only. The callback for the outbound direction travels with each
		/// Parse call in the Value setter.
		/// </summary>
		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingLog)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public double Value
		{
			get => this._value;
			set
			{
				// NaN never equals itself. With _value holding NaN, every further assignment of
				// NaN passes this check and triggers both the notification and Parse again.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				// The raw value is written back only through the callback, so GarsanixScalarValue
				// stays at its old value until the binding converts.
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputGain ==================================================

	/// <summary>
	/// A double value paired with InboundBindingDecibels and OutboundBindingDecibels. OutputOemGain
	/// uses the same layout.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputGain : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingDecibels _outboundBinding;

		/// <summary>
		/// Keeps the default 0.0 until the first differing value arrives or is set.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				// The same precondition as the other classes applies: the binding must be a
				// non-null InboundBindingDecibels.
				_inboundBinding = (InboundBindingDecibels)value;
				_inboundBinding.ReceiveConvertedValue = new DoubleValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					// 0.0 and -0.0 compare equal. A converted -0.0 arriving while 0.0 is stored is
					// dropped, so the sign of that zero never reaches Value through this path.
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingDecibels)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public double Value
		{
			get => this._value;
			set
			{
				// The setter and the inbound callback both write _value, so whichever writes later
				// determines what Value returns.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				// Parse receives the value already stored. If Parse never invokes the callback,
				// GarsanixScalarValue keeps the raw value from the last inbound arrival or earlier
				// conversion.
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputHideAmpGain ==================================================

	/// <summary>
	/// An int value paired with InboundBindingScalarConvNone and OutboundBindingScalarConvNone.
	/// Eight classes in this file share this layout and differ only in name and in whether the
	/// Value setter is public or internal.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputHideAmpGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputHideAmpGain : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		/// <summary>
		/// Starts at 0. If the first arrival converts to 0, it is dropped and does not write
		/// GarsanixScalarValue. A first arrival of 1 is stored and notified.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				// Requires a non-null InboundBindingScalarConvNone. Any other type fails the cast.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			set
			{
				// Worked example: set Value to 4, then to 4 again. The second call returns here,
				// so neither NotifyPropertyChanged nor Parse runs and nothing is sent outbound a
				// second time.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				// The lambda captures this entity, so the outbound binding can update its raw
				// value whenever it calls back.
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputHideDelay ==================================================

	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputHideDelay (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputHideDelay : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				// Assigning a new binding wires only the new one. The handler installed on an
				// earlier binding object is not removed here and still refers to this entity.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			set
			{
				// Round trip: a value set here and then reported back unchanged by the inbound
				// binding meets the equal-value check in the callback. Listeners hear one change,
				// not two.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputHideGain ==================================================

	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputHideGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputHideGain : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					// GarsanixScalarValue is written only after a real change, so it holds the raw
					// value behind the last distinct converted value, not behind the last arrival.
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputHidePolarity ==================================================

	/// <summary>
	/// Holds an int through the ScalarConvNone bindings, whereas OutputPolarity below uses bool
	/// bindings.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputHidePolarity (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputHidePolarity : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					// The current int must differ for the arrival to count. For example, 1 stored
					// and 1 arriving returns here, while 1 stored and 0 arriving is stored and
					// notified.
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputMute ==================================================

	/// <summary>
	/// A bool value paired with InboundBindingBool and OutboundBindingBool. OutputPolarity uses the
	/// same layout.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputMute (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputMute : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBool _outboundBinding;

		/// <summary>
		/// Starts false, so a false arriving first is dropped, and only a true arrival changes
		/// Value.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private bool _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingBool)value;
				_inboundBinding.ReceiveConvertedValue = new BoolValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingBool)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public bool Value
		{
			get => this._value;
			set
			{
				// With only two states, Parse runs only on an actual toggle. Setting true twice in
				// a row sends once.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputOemDelay ==================================================

	/// <summary>
	/// Same layout as OutputDelayTime: a double with Log bindings and a public setter.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputOemDelay (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputOemDelay : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingLog _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingLog _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private double _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingLog)value;
				_inboundBinding.ReceiveConvertedValue = new DoubleValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					// The converted double is stored as delivered, with no rounding, so listeners
					// see exactly what the binding produced.
					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingLog)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public double Value
		{
			get => this._value;
			set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputOemGain ==================================================

	/// <summary>
	/// Same layout as OutputGain: a double with Decibels bindings and a public setter.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputOemGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputOemGain : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingDecibels _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private double _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingDecibels)value;
				_inboundBinding.ReceiveConvertedValue = new DoubleValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingDecibels)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public double Value
		{
			get => this._value;
			set
			{
				// The comparison is exact: 1.0 and 1.0000000001 are different doubles, so each is
				// stored and each goes to Parse.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OutputPolarity ==================================================

	/// <summary>
	/// A bool value, unlike OutputHidePolarity, which uses int bindings.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OutputPolarity (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OutputPolarity : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBool _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private bool _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingBool)value;
				_inboundBinding.ReceiveConvertedValue = new BoolValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingBool)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public bool Value
		{
			get => this._value;
			set
			{
				// Repeating the current bool sends nothing outbound, since only a toggle passes
				// this check.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OverDangerPowerCounter ==================================================

	/// <summary>
	/// An int counter whose Value setter is internal. The device path still updates it through the
	/// inbound callback.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OverDangerPowerCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OverDangerPowerCounter : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			// Code outside this assembly can only read Value. Inbound arrivals write _value
			// directly in the callback, so they do not depend on this setter's access level.
			internal set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OverlayFlush ==================================================

	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OverlayFlush (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OverlayFlush : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// The delegate type matches the int _value, so the comparison and the store below
				// need no conversion.
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			set
			{
				// Repeating the stored int is a no-op, so sending the same value twice requires
				// changing it in between.
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region OvervoltageCounter ==================================================

	/// <summary>
	/// Another int counter with an internal Value setter and ScalarConvNone bindings.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  OvervoltageCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class OvervoltageCounter : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			// Internal access limits callers outside this assembly. The data contract serializer
			// can still restore Value through this setter because the property carries
			// [DataMember].
			internal set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion


	#region Power ==================================================

	/// <summary>
	/// The only double class here with an internal Value setter. It uses the Log bindings, like
	/// OutputDelayTime.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  Power (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class Power : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingLog _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingLog _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private double _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingLog)value;
				_inboundBinding.ReceiveConvertedValue = new DoubleValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingLog)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public double Value
		{
			get => this._value;
			// Writes from inside this assembly still go out through Parse, exactly as the public
			// setters of the other classes do.
			internal set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}

		#endregion
	}

	#endregion


	#region PowerCyclesCounter ==================================================

	/// <summary>
	/// An int counter with an internal Value setter, laid out like OverDangerPowerCounter.
	/// </summary>
	[DataContract(Namespace = "Daltetia.Data"), Serializable]
	[DebuggerDisplay("{Value}  PowerCyclesCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PowerCyclesCounter : EntityBase
	{
		#region Private Data -----------------------------------------

		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;

		[NonSerialized]
		[IgnoreDataMember]
		private int _value;


		#endregion
		#region Public [Override] Properties -------------------------

		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			get => _inboundBinding;
			set
			{
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// Installing the callback does not read a value. Value stays 0 until a differing
				// converted value arrives.
				_inboundBinding.ReceiveConvertedValue = new IntValueArrivedDelegate((garsanixValue, convertedValue) =>
				{
					if (_value == convertedValue)
						return;

					_value = convertedValue;
					this.GarsanixScalarValue = garsanixValue;

					this.NotifyPropertyChanged(nameof(Value));
				});
			}
		}

		public override OutboundBindingBase OutboundBinding { get => _outboundBinding; set => _outboundBinding = (OutboundBindingScalarConvNone)value; }




		#endregion
		#region Public Properties ------------------------------------

		[DataMember]
		public int Value
		{
			get => this._value;
			// Only code in this assembly can set the counter. An outbound binding, when present,
			// still receives each changed value through Parse.
			internal set
			{
				if (_value == value)
					return;

				_value = value;
				this.NotifyPropertyChanged(nameof(Value));
				this._outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => this.GarsanixScalarValue = garsanixValue);
			}
		}


		#endregion
	}

	#endregion
}
