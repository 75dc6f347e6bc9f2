/*
 * Defines a family of sealed entity classes that each hold one typed value (int, double, bool,
 * string or byte array) and connect it to a device through a matched pair of inbound and outbound
 * bindings. Assigning InboundBinding casts it to the class's concrete binding type and installs a
 * callback. That callback writes the converted value into the backing field, stores the raw form
 * in GarsanixScalarValue or GarsanixBinaryValue, then raises "Value". Setting Value goes the other
 * way: it updates the field, raises "Value", then hands the value and the entity's object, method,
 * data type and layer numbers to the outbound binding's Parse, whose callback stores the raw form.
 * Both paths share the backing field and skip unchanged values. The inbound path writes the field
 * directly, so a received value is never passed to Parse.
 */
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Int-valued entity bound through InboundBindingEnumSelect and OutboundBindingEnumSelect. Each
	/// of its own fields carries [NonSerialized], so the binary formatter writes none of them. In
	/// the data contract, the InboundBinding and Value properties carry the state; OutboundBinding
	/// has no [DataMember] and so is left out.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteInputTypeSelect (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteInputTypeSelect : EntityBase
	{
		/// <summary>
		/// Typed copy of the inbound binding, kept so the callback can be installed on the concrete
		/// type; the base-typed getter returns this same object.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;
		/// <summary>
		/// Marked [DataMember] while its backing field is excluded, so data contract serialization
		/// reaches the binding only through this property's getter and setter.
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			// The cast throws InvalidCastException for a binding that is not an
			// InboundBindingEnumSelect. A null value passes the cast but then fails when the
			// callback is assigned, so a binding must be supplied. The callback is assigned with
			// =, replacing whatever this binding object held before.
			set
			{
				this._inboundBinding = (InboundBindingEnumSelect)value;
				// garsanixValue is the raw form as received and convertedValue the int kept as
				// Value. Writing _value directly, not through the Value setter, keeps a received
				// value from being sent back out through Parse.
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// An equal value is dropped, so a device repeating its current state raises no
					// notification and leaves GarsanixScalarValue unchanged.
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					// The raw value is stored before the notification, so listeners reacting to
					// "Value" already see the matching GarsanixScalarValue.
					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			// Returns the same typed binding object that was assigned, through the base type; null
			// until a binding is set.
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				// A null binding passes this cast and leaves later Value changes local; a binding
				// of another concrete type throws InvalidCastException.
				this._outboundBinding = (OutboundBindingEnumSelect)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		/// <summary>
		/// Backing field shared by the inbound callback and the Value setter; it stays 0 until
		/// either path writes it.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;
		[DataMember]
		public int Value
		{
			get
			{
				return this._value;
			}
			// Example: with Value at 3, setting 3 returns at once with no notification and no
			// Parse. Setting 5 stores 5, raises "Value", then passes 5 with this entity's
			// ObjectNumber, MethodNumber, MethodDataType and LayerNumber to Parse.
			set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				// Listeners are told before the outbound binding runs, so they may read Value
				// before Parse has produced the matching GarsanixScalarValue.
				NotifyPropertyChanged("Value");
		
				// With no outbound binding the change stays local. The callback is the only place
				// where a locally set value updates GarsanixScalarValue.
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					// Runs only if and when Parse invokes the callback; the raw form produced
					// there replaces GarsanixScalarValue.
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Double-valued entity on the Decibels binding pair; apart from the value type, it follows the
	/// same inbound and outbound paths as RouteInputTypeSelect.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteMixGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteMixGain : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingDecibels)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// Equality on doubles is exact. 0.0 and -0.0 compare equal, so a switch
					// between them is dropped. NaN never equals itself, so a NaN arriving while
					// the value is already NaN is still stored and notified each time.
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingDecibels _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingDecibels)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;
		[DataMember]
		public double Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// Same exact comparison as the inbound path: values differing by the smallest
				// step, such as 1.0 and 1.0000000000000002, count as a change and reach Parse.
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Int-valued entity on the EnumSelect binding pair, with the same shape as
	/// RouteInputTypeSelect, including a public Value setter through which any caller can send a
	/// value out.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteSelect (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteSelect : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				// Installing the callback here is what makes received values reach Value; until
				// InboundBinding is assigned, the entity changes only through its Value setter.
				this._inboundBinding = (InboundBindingEnumSelect)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingEnumSelect)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;
		[DataMember]
		public int Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				// The address numbers are read at the moment of the set, so Parse receives
				// whatever ObjectNumber, MethodNumber, MethodDataType and LayerNumber hold then.
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Int-valued entity on the EnumSelect pair, behaving like RouteSelect. Its DebuggerDisplay
	/// shows Value, then the object, method and layer numbers and Index.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteSocketSelect (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteSocketSelect : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingEnumSelect)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// The comparison is against the backing field. A value sent out by the Value
					// setter and then reported back unchanged is therefore dropped here, with no
					// second notification.
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingEnumSelect)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;
		[DataMember]
		public int Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Int-valued entity on the EnumSelect pair, identical in behaviour to RouteSelect.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteSource (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteSource : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				// Reassigning InboundBinding to a new binding object installs the callback on that
				// object; nothing here clears the earlier object's callback, which still points at
				// this entity.
				this._inboundBinding = (InboundBindingEnumSelect)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingEnumSelect)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;
		[DataMember]
		public int Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Int-valued entity on the EnumSelect pair, with the same public Value setter and paths as
	/// RouteSelect.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteSourceInputSelect (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteSourceInputSelect : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingEnumSelect)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingEnumSelect)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;
		[DataMember]
		public int Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// Only a changed int goes on: setting 0 on an entity whose field is still at its
				// default 0 sends nothing to Parse.
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Bool-valued entity on the Bool binding pair. Its Value setter is internal, so code outside
	/// this assembly can read Value but cannot set it directly; received values still arrive
	/// through the inbound callback.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  RouteUseMatrix (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteUseMatrix : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBool)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// A bool has only two states, so each callback that gets past this check flips
					// Value and raises exactly one notification.
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBool _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBool)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private bool _value;
		[DataMember]
		public bool Value
		{
			get
			{
				return this._value;
			}
			// Assembly code that sets Value through this internal setter still triggers the
			// outbound Parse, just as the public setters of the other classes do.
			internal set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Double-valued entity on the Log binding pair, with the same paths and exact double
	/// comparison as RouteMixGain.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  SleepTime (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class SleepTime : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingLog _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingLog)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingLog _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				// Only an OutboundBindingLog or null is accepted here; any other binding type
				// throws InvalidCastException.
				this._outboundBinding = (OutboundBindingLog)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;
		[DataMember]
		public double Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Byte-array entity on the BinaryConvNone binding pair. Equality is by contents rather than by
	/// reference, and the raw form is kept in GarsanixBinaryValue.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  SnapData (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class SnapData : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryConvNone _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBinaryConvNone)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// The callback's value is dropped if it is the same array object, or a
					// different array with the same bytes in the same order; for example, {1,2,3}
					// received while {1,2,3} is held makes no change.
					if (this._value == convertedValue || (this._value != null && this._value.SequenceEqual(convertedValue))) return;

					this._value = convertedValue;

					// The binary classes keep the raw value in GarsanixBinaryValue instead of
					// GarsanixScalarValue.
					this.GarsanixBinaryValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryConvNone _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBinaryConvNone)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private byte[] _value;
		[DataMember]
		public byte[] Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// Null replacing null is dropped by the reference test. Null replacing an array,
				// or an array replacing null, always counts as a change, since SequenceEqual runs
				// only when both are non-null.
				if (this._value == value || (this._value != null && value != null && this._value.SequenceEqual(value))) return;
				
				// The array is held by reference, not copied. Changes the caller later makes to it
				// show through Value without a notification, and setting that same array again is
				// dropped by the reference test.
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixBinaryValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Bool-valued entity on the Bool binding pair, like RouteUseMatrix but with a public Value
	/// setter.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  SnapLock (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class SnapLock : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBool _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBool)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBool _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBool)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private bool _value;
		[DataMember]
		public bool Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				// A bool change always reaches Parse when an outbound binding is set, since the
				// check above passes only for the opposite state.
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Holds a name as a string through binary-string bindings. The raw form lives in
	/// GarsanixBinaryValue.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  SnapName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class SnapName : EntityBase
	{
		/// <summary>
		/// Typed inbound binding for string values; the callback it carries fills the string Value
		/// and the binary raw form.
		/// </summary>
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBinaryString)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// String == compares contents ordinally. An equal string in a new instance is
					// dropped, null against null is dropped, and null against any non-null string
					// counts as a change.
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixBinaryValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBinaryString)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private string _value;
		[DataMember]
		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// Same ordinal comparison on the outgoing side: a change in letter case alone,
				// such as "Main" to "main", is a change and reaches Parse.
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixBinaryValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Double-valued entity on the Log binding pair, the same in behaviour as SleepTime.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  StandbyTime (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class StandbyTime : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingLog _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingLog)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingLog _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingLog)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private double _value;
		[DataMember]
		public double Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// An unchanged double returns before the notification and Parse, so
				// GarsanixScalarValue is left as it was.
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Int-valued entity on the ScalarConvNone binding pair. Its internal Value setter lets outside
	/// code read the count but not set it directly.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  StartFailCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class StartFailCounter : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingScalarConvNone)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					// Repeated reports of the same count are dropped, so a handler sees one
					// notification per distinct count, such as 2 then 3, not one per report.
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixScalarValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingScalarConvNone)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private int _value;
		[DataMember]
		public int Value
		{
			get
			{
				return this._value;
			}
			internal set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixScalarValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// String-valued entity on the BinaryString binding pair with an internal Value setter; the raw
	/// form is kept in GarsanixBinaryValue.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  StartingName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class StartingName : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBinaryString)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixBinaryValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBinaryString)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private string _value;
		[DataMember]
		public string Value
		{
			get
			{
				return this._value;
			}
			internal set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixBinaryValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// String-valued entity identical in behaviour to StartingName, including the internal Value
	/// setter.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  StartupFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class StartupFaultName : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBinaryString)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue) return;

					this._value = convertedValue;

					this.GarsanixBinaryValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBinaryString)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private string _value;
		[DataMember]
		public string Value
		{
			get
			{
				return this._value;
			}
			internal set
			{
				if (this._value == value) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					this.GarsanixBinaryValue = garsanixValue;
				});
			}
		}
	}
}
namespace Daltetia.Data
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.Serialization;
		
	/// <summary>
	/// Byte-array entity on the BinaryConvNone pair, with the same content-based equality and
	/// public setter as SnapData.
	/// </summary>
	[Serializable]
	[DataContract(Namespace="Daltetia.Data")]
	[DebuggerDisplay("{Value}  StaticIp (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class StaticIp : EntityBase
	{
		[NonSerialized]
		[IgnoreDataMember]
		private InboundBindingBinaryConvNone _inboundBinding;
		[DataMember]
		public override InboundBindingBase InboundBinding
		{
			set
			{
				this._inboundBinding = (InboundBindingBinaryConvNone)value;
				this._inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
				{
					if (this._value == convertedValue || (this._value != null && this._value.SequenceEqual(convertedValue))) return;

					this._value = convertedValue;

					this.GarsanixBinaryValue = garsanixValue;

					NotifyPropertyChanged("Value");
				};
			}
			get
			{
				return this._inboundBinding;
			}
		}


		[NonSerialized]
		[IgnoreDataMember]
		private OutboundBindingBinaryConvNone _outboundBinding;
		public override OutboundBindingBase OutboundBinding
		{
			set
			{
				this._outboundBinding = (OutboundBindingBinaryConvNone)value;
			}
			get
			{
				return this._outboundBinding;
			}
		}
		
		[NonSerialized]
		[IgnoreDataMember]
		private byte[] _value;
		[DataMember]
		public byte[] Value
		{
			get
			{
				return this._value;
			}
			set
			{
				// Example: while {1,2,3,4} is held, a new array {1,2,3,4} is dropped; {1,2,3,5}
				// differs in its last byte and is stored, notified and sent to Parse.
				if (this._value == value || (this._value != null && value != null && this._value.SequenceEqual(value))) return;
				
				this._value = value;
				
				NotifyPropertyChanged("Value");
		
				this._outboundBinding?.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue =>
				{
					// GarsanixBinaryValue changes only through this callback or the inbound one; a
					// set dropped as equal leaves it as it was.
					this.GarsanixBinaryValue = garsanixValue;
				});
			}
		}
	}
}
