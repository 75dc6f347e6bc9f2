/*
 * Each sealed class here mirrors one device value, addressed by ObjectNumber, MethodNumber and
 * LayerNumber, and keeps it in step in both directions. Values from the device arrive through an
 * inbound binding: its setter attaches a ReceiveConvertedValue callback that stores the converted
 * value, stores the raw form, and raises PropertyChanged for Value. Local writes go through the
 * Value setter, which stores the value, raises the notification, and then passes the value and
 * address to the outbound binding's Parse. Parse hands back the raw form through a delegate.
 * Scalar entities keep that raw form as a short in GarsanixScalarValue, while string and
 * byte-array entities keep a byte array in GarsanixBinaryValue. The inbound binding must be
 * assigned before device values can reach an entity; the outbound binding may stay null, and then
 * local writes only notify.
 */
namespace Daltetia.Data
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// AmpMaxPowerPerChannel - [0101 - maximale Kanalleistungen](30115)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpMaxPowerPerChannel (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpMaxPowerPerChannel : EntityBase
    {
       /// <summary>
       /// The binding is held as its concrete type so the callback can be typed. The field is
       /// excluded from both serializers; only the InboundBinding property carries [DataMember].
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingLog _inboundBinding;
        /// <summary>
        /// The setter casts the value to InboundBindingLog, so a binding of any other type throws
        /// InvalidCastException. If null is assigned, the cast succeeds but the next statement
        /// throws NullReferenceException when it sets ReceiveConvertedValue.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingLog)value;
                 // The callback is given both the raw short and the converted double, but only the
                 // double is compared. A new raw value that converts to the same double is
                 // dropped, and GarsanixScalarValue keeps the older raw value. NaN never equals
                 // itself, so each incoming NaN is stored and notified again.
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    // The notification comes after both fields are written, so listeners see a
                    // matching raw value. This path does not call Parse, so a value received from
                    // the device is never passed back to the outbound binding.
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingLog _outboundBinding;

       /// <summary>
       /// Unlike InboundBinding, this property has no [DataMember], so data-contract serialization
       /// leaves it out.
       /// </summary>
       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 // A binding of another type throws InvalidCastException. Null is accepted, and
                 // the Value setter then skips Parse through its null-conditional call.
                 _outboundBinding = (OutboundBindingLog)value;
             }
       }

       /// <summary>
       /// The backing field is excluded from serialization. The Value property carries
       /// [DataMember], so a data-contract serializer reads and writes it through the getter and
       /// setter.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private double _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public double Value 
        {
            get
            { 
            	return _value; 
            }
            set
            {
                // The check uses double equality. 0.0 and -0.0 compare equal, so changing only the
                // sign of zero is ignored. NaN compares unequal to itself, so assigning NaN twice
                // runs the notification and Parse both times.
                if (_value == value)
                {
                    return;
                }

                _value = value;
                // The notification comes before Parse. Listeners therefore see the new Value while
                // GarsanixScalarValue still holds the previous raw value, until Parse calls the
                // delegate.
                NotifyPropertyChanged(nameof(Value));
                	// Parse gets the object, method, data type and layer address along with the
                	// value. The raw short it produces is stored through the delegate, so
                	// GarsanixScalarValue follows the last value handed to the converter.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpOvercurrentCounter - [0103 - Überstromzähler](30117)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpOvercurrentCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpOvercurrentCounter : EntityBase
    {
       /// <summary>
       /// This class follows the pattern above but holds an int. The int is compared directly, so
       /// two raw values that convert to the same int count as no change.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingScalarConvNone _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingScalarConvNone)value;
                 // Each assignment of a binding installs a fresh callback on it. The callback
                 // updates _value and GarsanixScalarValue and then raises PropertyChanged, without
                 // calling Parse.
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingScalarConvNone _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingScalarConvNone)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private int _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public int Value 
        {
            get
            { 
            	return _value; 
            }
            // The setter is internal, so outside this assembly Value changes only when the inbound
            // callback fires.
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                // Listeners run before Parse. If Value goes from 4 to 5, a handler that reads
                // GarsanixScalarValue still sees the raw form of 4.
                NotifyPropertyChanged(nameof(Value));
                	// Parse takes the int together with the full address. If it never calls the
                	// delegate, GarsanixScalarValue keeps whatever raw value it held before.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpOvercurrentShutdownCounter - [0104 - Überstromabschaltzähler](30118)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpOvercurrentShutdownCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpOvercurrentShutdownCounter : EntityBase
    {
       /// <summary>
       /// This entity is the same as the previous counter: an int value, scalar raw storage, and
       /// the same binding types.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingScalarConvNone _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingScalarConvNone)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingScalarConvNone _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingScalarConvNone)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private int _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public int Value 
        {
            get
            { 
            	return _value; 
            }
            // The setter is internal, and a write of the current value returns before the
            // notification and before Parse.
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// With no outbound binding, the write stops after the notification and
                	// GarsanixScalarValue is left unchanged.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpPermissibleIds - [0105 - freigegebene IDs](30127)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpPermissibleIds (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpPermissibleIds : EntityBase
    {
       /// <summary>
       /// A string carried as binary device data. Its raw form goes to GarsanixBinaryValue, not
       /// GarsanixScalarValue.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingBinaryString _inboundBinding;
        /// <summary>
        /// The cast demands InboundBindingBinaryString, so a scalar binding assigned here throws
        /// InvalidCastException.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingBinaryString)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    // String == compares characters, not references, so a new string instance with
                    // the same text is ignored. Null and the empty string count as different, so a
                    // change between them stores the new value and notifies.
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    // The raw byte array is kept as passed in by the binding; the callback does
                    // not copy it.
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingBinaryString _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingBinaryString)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private string _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public string Value 
        {
            get
            { 
            	return _value; 
            }
            // The setter is internal, so code outside this assembly can only read the IDs.
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// The delegate takes a byte array, matching the binary raw storage. The scalar
                	// raw property is never touched by this entity.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(byte[] garsanixValue) { GarsanixBinaryValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpProtectionGainReduction - [0130 - Vorkommendste Gainreduction](30058)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpProtectionGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpProtectionGainReduction : EntityBase
    {
       /// <summary>
       /// This is a double entity with decibel bindings. Its structure is the same as
       /// AmpMaxPowerPerChannel, except that the Value setter is internal.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingDecibels _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingDecibels)value;
                 // The converted double is compared with ==, so the NaN and signed-zero cases
                 // described earlier apply here as well.
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingDecibels _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingDecibels)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private double _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public double Value 
        {
            get
            { 
            	return _value; 
            }
            // Only code inside this assembly can write the value. Each accepted write notifies
            // first and then runs Parse.
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpProtectionReason - [0129 - Vorkommendster ErrCode aller Amps](30140)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpProtectionReason (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpProtectionReason : EntityBase
    {
       /// <summary>
       /// The value is held as an int, and both directions go through the enum-select bindings.
       /// Whatever the int stands for is decided by those bindings, not by this class.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingEnumSelect _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 // A binding of any other type throws InvalidCastException at this cast.
                 _inboundBinding = (InboundBindingEnumSelect)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingEnumSelect _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingEnumSelect)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private int _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public int Value 
        {
            get
            { 
            	return _value; 
            }
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// The int is passed unchanged to Parse, and the raw short it yields is stored
                	// through the delegate.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpProtectLog - [0127 - sortiertes Schutzlog](30055)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpProtectLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpProtectLog : EntityBase
    {
       /// <summary>
       /// This entity holds a raw byte array in both its converted and raw forms. Arrays are
       /// compared by content, not only by reference.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingBinaryConvNone _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingBinaryConvNone)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    // The reference test covers the same array and the case where both sides are
                    // null; SequenceEqual then compares element by element. If _value is {1,2,3}
                    // and a new array {1,2,3} arrives, nothing changes and GarsanixBinaryValue
                    // keeps the earlier raw array. If {1,2} arrives instead, it is stored and
                    // notified.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
                    {
                      return;
                    }

                    // The incoming array is stored by reference, so later changes to that array
                    // show through Value without any notification.
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingBinaryConvNone _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingBinaryConvNone)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private byte[] _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public byte[] Value 
        {
            get
            { 
            	return _value; 
            }
            internal set
            {
                // Unlike the callback, the setter also checks value for null before calling
                // SequenceEqual. Assigning null while {1} is stored is a change: null is stored,
                // listeners are notified, and Parse receives null.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
                {
                    return;
                }

                // The caller's array is kept, not a copy, so the caller and this entity share it
                // after the write.
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(byte[] garsanixValue) { GarsanixBinaryValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpProtectReasonLog - [0128 - sortiertes Log der Schutzursachen](30056)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpProtectReasonLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpProtectReasonLog : EntityBase
    {
       /// <summary>
       /// This is structurally identical to AmpProtectLog, with the same binary bindings and the
       /// same content comparison.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingBinaryConvNone _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingBinaryConvNone)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    // When the contents are equal, the callback returns early, so neither _value
                    // nor GarsanixBinaryValue is replaced by the new array.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingBinaryConvNone _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingBinaryConvNone)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private byte[] _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public byte[] Value 
        {
            get
            { 
            	return _value; 
            }
            internal set
            {
                // A new array with the same bytes is treated as no change. The stored reference
                // stays the old array, and Parse is not called.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(byte[] garsanixValue) { GarsanixBinaryValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpVhfMuteCounter - [0101 - Stummschaltung-Zähler](30215)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpVhfMuteCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpVhfMuteCounter : EntityBase
    {
       /// <summary>
       /// This is another int counter with scalar bindings. It behaves exactly like
       /// AmpOvercurrentCounter.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingScalarConvNone _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingScalarConvNone)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingScalarConvNone _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingScalarConvNone)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private int _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public int Value 
        {
            get
            { 
            	return _value; 
            }
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// Parse returns the raw short only through the delegate; this setter computes
                	// no raw value itself.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// AmpVhfShutdownCounter - [0104 - Abschaltung-Zähler](30218)
    /// </summary>
    [DebuggerDisplay("{Value}  AmpVhfShutdownCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class AmpVhfShutdownCounter : EntityBase
    {
       /// <summary>
       /// This is an int counter with scalar bindings. Device updates reach it only after
       /// InboundBinding has been assigned.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingScalarConvNone _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingScalarConvNone)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingScalarConvNone _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingScalarConvNone)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private int _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public int Value 
        {
            get
            { 
            	return _value; 
            }
            // The setter is internal. An unchanged value returns before the notification, so
            // listeners never see duplicate events from this path.
            internal set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// ApplyToneForSpeakerLocate - [0121 - Anregevoltage](30076)
    /// </summary>
    [DebuggerDisplay("{Value}  ApplyToneForSpeakerLocate (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class ApplyToneForSpeakerLocate : EntityBase
    {
       /// <summary>
       /// This double entity uses voltage bindings. Its Value setter is public, so outside callers
       /// can push a value towards the device.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingVolts _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingVolts)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingVolts _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingVolts)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private double _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public double Value 
        {
            get
            { 
            	return _value; 
            }
            // A public write of a new value notifies and then calls Parse. If the device later
            // echoes the same double back, the inbound equality check ignores it.
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// The raw short for the voltage is set only if Parse calls back through the
                	// delegate.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// BandInfoPath - [0210 - Bandbezeichnung der Bandabwahl](30148)
    /// </summary>
    [DebuggerDisplay("{Value}  BandInfoPath (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class BandInfoPath : EntityBase
    {
       /// <summary>
       /// This string entity uses binary bindings and, unlike AmpPermissibleIds, has a public
       /// setter. Its raw form lives in GarsanixBinaryValue.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingBinaryString _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingBinaryString)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingBinaryString _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingBinaryString)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private string _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public string Value 
        {
            get
            { 
            	return _value; 
            }
            // Any caller can write this value. An identical string returns early, so Parse is not
            // run again for the same text.
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// Parse gets the string and the address, and the resulting bytes are stored
                	// through the byte-array delegate.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(byte[] garsanixValue) { GarsanixBinaryValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// BellFrequencyInput - [0142 - Glockenfilterfrequenz](30310)
    /// </summary>
    [DebuggerDisplay("{Value}  BellFrequencyInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class BellFrequencyInput : EntityBase
    {
       /// <summary>
       /// This double entity uses kHz bindings, and its setter is public. The inbound path and the
       /// outbound path each update GarsanixScalarValue on their own.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingkHz _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingkHz)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingkHz _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingkHz)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private double _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public double Value 
        {
            get
            { 
            	return _value; 
            }
            // A public write goes through the same double comparison, so writing the value already
            // held does nothing.
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// With no outbound binding, the new value is stored and notified but never
                	// converted, and the raw short keeps its old value.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// BellFrequencyOutput - [0141 - Mittenfrequenz_Ausgang](30309)
    /// </summary>
    [DebuggerDisplay("{Value}  BellFrequencyOutput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class BellFrequencyOutput : EntityBase
    {
       /// <summary>
       /// This entity mirrors BellFrequencyInput at its own address, with the same kHz bindings and
       /// a public setter.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingkHz _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingkHz)value;
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingkHz _outboundBinding;

       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingkHz)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private double _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public double Value 
        {
            get
            { 
            	return _value; 
            }
            // The sequence for a write is: equality check, store, notification, then Parse.
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }

    /// <summary>
    /// BellGainInput - [0140 - MittenGainEingang](30308)
    /// </summary>
    [DebuggerDisplay("{Value}  BellGainInput (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    public sealed class BellGainInput : EntityBase
    {
       /// <summary>
       /// This double entity uses decibel bindings and a public setter.
       /// </summary>
       [NonSerialized]
       [IgnoreDataMember]
       private InboundBindingDecibels _inboundBinding;
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get => _inboundBinding;
            set 
            {
                 _inboundBinding = (InboundBindingDecibels)value;
                 // As in every entity here, a received value changes _value and GarsanixScalarValue
                 // together and sends nothing back.
                 _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                 {
                    if (_value == convertedValue)
                    {
                      return;
                    }

                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                 };
            }
        }

       [NonSerialized]
       [IgnoreDataMember]
       private OutboundBindingDecibels _outboundBinding;

       /// <summary>
       /// The cast requires OutboundBindingDecibels, and null leaves local writes unsent.
       /// </summary>
       public override OutboundBindingBase OutboundBinding
       {
            get => _outboundBinding;
            set
            {
                 _outboundBinding = (OutboundBindingDecibels)value;
             }
       }

       [NonSerialized]
       [IgnoreDataMember]
       private double _value;

       [DataMember]
        /// <summary>
        /// Gets/sets Value
        /// </summary>
        public double Value 
        {
            get
            { 
            	return _value; 
            }
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                NotifyPropertyChanged(nameof(Value));
                	// This is the last step of a write, reached only after listeners have already
                	// seen the new Value.
                	_outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate(short garsanixValue) { GarsanixScalarValue = garsanixValue; });
            }
        }
    }
}
