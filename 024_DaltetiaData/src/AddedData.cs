/*
 * Each class here holds one typed value and links it to inbound and outbound bindings of matching
 * type. Data comes in when the inbound binding invokes the callback that the InboundBinding setter
 * installs: it stores the converted value, keeps the raw form in GarsanixScalarValue or
 * GarsanixBinaryValue, and announces Value. Data goes out when Value is written: the value is
 * stored, announced, then passed with the entity's object, method, data type and layer numbers to
 * the outbound binding's Parse, whose callback records the encoded form. Both paths stop early
 * when the value is unchanged, and nothing arrives until an inbound binding is assigned.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Data
{
    /// <summary>
    /// Holds a double that arrives through a decibel inbound binding and leaves through a decibel
    /// outbound binding; only this assembly can write Value. Every class in this file uses the same
    /// DataContract namespace, so their serialized forms share one namespace.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PowerGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PowerGainReduction : EntityBase
    {
        /// <summary>
        /// All three backing fields carry [NonSerialized] and [IgnoreDataMember], so binary
        /// serialization keeps none of them, and data contract serialization sees this state only
        /// through the InboundBinding and Value properties marked [DataMember].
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
        /// Marked [DataMember], so the inbound binding travels with the entity under data contract
        /// serialization, and restoring it goes through the setter below, which reattaches the
        /// callback.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                // The explicit cast requires an InboundBindingDecibels or a subclass; any other
                // type throws InvalidCastException before the field changes. A null passes the
                // cast and is stored, but the next statement then throws NullReferenceException.
                _inboundBinding = (InboundBindingDecibels)value;
                // Plain assignment replaces whatever callback the binding already had, so one
                // binding delivers to one entity at a time. The anonymous delegate captures this
                // instance and is the only path by which a received reading reaches _value.
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue)
                {
                    // Exact double comparison: a reading of 3.0 that arrives twice raises one
                    // notice. The early return also skips the GarsanixScalarValue assignment, so
                    // two raw readings that convert to the same double leave the first raw reading
                    // in place. NaN never equals itself, so each NaN reading passes and notifies.
                    if (_value == convertedValue)
                        return;
                    // Writing the field directly instead of going through Value keeps a received
                    // reading from being handed to the outbound binding's Parse.
                    _value = convertedValue;
                    // The raw reading is stored before the notice, so listeners that read
                    // GarsanixScalarValue see the value that matches the new Value.
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        /// <summary>
        /// Not marked [DataMember], so the outbound binding does not travel with serialized data
        /// and has to be assigned again afterwards for writes to be sent. Unlike the inbound
        /// setter, a null passes the cast and is simply stored.
        /// </summary>
        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingDecibels)value;
        }

        /// <summary>
        /// Serialized through this property, since the field behind it is excluded; the getter
        /// returns the last value stored by either path.
        /// </summary>
        [DataMember]
        public double Value
        {
            get =>
                _value;
            internal set
            {
                // A write equal to the stored double is dropped entirely: no notice and no call to
                // Parse.
                if (_value == value)
                    return;
                _value = value;
                // While listeners handle this notice, GarsanixScalarValue still holds its earlier
                // content; within this setter it changes only through the callback passed to Parse
                // on the next line.
                NotifyPropertyChanged(nameof(Value));
                // The callback stores the encoded form as GarsanixScalarValue, so that field follows
                // the last value sent and not only the last one received. With no outbound
                // binding, the change stays local.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Holds a byte array; the inbound callback receives two byte arrays, the raw one and the
    /// converted one, and keeps both. Only this assembly can write Value.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PowerLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PowerLog : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                // Same cast rule as the other entities: only an InboundBindingBinaryConvNone is
                // accepted, another type throws InvalidCastException, and a null fails at the
                // callback assignment.
                _inboundBinding = (InboundBindingBinaryConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (byte[] garsanixValue, byte[] convertedValue)
                {
                    // Arrays count as equal here when they are the same reference or hold the same
                    // bytes in the same order. Example: stored {1,2,3} and a new incoming array
                    // {1,2,3} give no notice; {1,2,4} replaces the stored array and notifies.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
                        return;
                    // The converted array itself is kept, so Value hands out that same array
                    // instance.
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingBinaryConvNone)value;
        }

        [DataMember]
        public byte[] Value
        {
            get =>
                _value;
            internal set
            {
                // Null is settled by the reference test first: null over null returns, while null
                // over an array, or an array over null, skips SequenceEqual and is stored.
                // Example: stored {5}, write null, and the stored value becomes null, a notice is
                // raised and null is passed to Parse.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
                    return;
                // The caller's array is kept by reference, so later edits to it show through Value
                // without a notice or a new send.
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Sending happens after the notice. The callback records the encoded bytes in
                // GarsanixBinaryValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixBinaryValue = e);
            }
        }
    }

    /// <summary>
    /// Holds an int whose raw form is a short, fed by scalar bindings; Value has a public setter,
    /// so any caller can trigger a send.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PresetComponentNameIndex (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PresetComponentNameIndex : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                // The raw short goes to GarsanixScalarValue and the int to _value; because only
                // the int is compared, a repeated int drops its raw reading with it.
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            set
            {
                // Ints compare exactly, so writing the current number again neither notifies nor
                // sends.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Notice first, then send. The callback keeps GarsanixScalarValue at the encoded form
                // of this value.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Same int-over-scalar-binding arrangement as PresetComponentNameIndex, with a public Value
    /// setter.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PresetComponentNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PresetComponentNumber : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                // Replaces any callback already on the binding, so if one binding object is given
                // to two entities only the later one receives readings.
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            set
            {
                // Example: Value is 4; writing 4 returns here, while writing 7 stores 7, notifies,
                // then sends 7.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Parse receives this entity's own object, method, data type and layer numbers, so
                // the same value written to two entities is sent with each entity's own numbers.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Another int entity over scalar bindings with a public setter; the raw form of each reading
    /// is a short.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PresetHideLatency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PresetHideLatency : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                // A binding of another type throws InvalidCastException before the assignment
                // completes, so a failed set leaves the previous binding in place; a null, by
                // contrast, is stored before the callback line throws.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    // The notice comes last, after both _value and GarsanixScalarValue hold the
                    // new reading.
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            set
            {
                // Stored, announced and sent in that order; a listener that writes Value during
                // the notice makes its own nested Parse call before this one runs.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Holds a double carried by Log bindings; the raw form is a short and Value has a public
    /// setter.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PresetLatency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PresetLatency : EntityBase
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

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingLog)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue)
                {
                    // A double that matches the stored one exactly is ignored together with its
                    // raw short.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingLog)value;
        }

        [DataMember]
        public double Value
        {
            get =>
                _value;
            set
            {
                // Comparison is exact: 0.1 + 0.2 does not equal 0.3 in double arithmetic, so such
                // a write counts as a change and is sent.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // The Log outbound binding encodes the value, and the callback stores the encoded
                // result in GarsanixScalarValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Holds a string whose raw form is a byte array; the inbound callback keeps the received
    /// bytes, and writes go out through the string outbound binding.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PresetName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PresetName : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryString _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private string _value;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                // Only an InboundBindingBinaryString passes; any other type throws
                // InvalidCastException and a null fails when the callback is assigned.
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = delegate (byte[] garsanixValue, string convertedValue)
                {
                    // String == compares contents ordinally, so a name equal character for
                    // character to the stored one is dropped even when it is a new instance; names
                    // differing only in letter case count as changes. Null equals only null.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    // GarsanixBinaryValue holds the bytes the name was received as, until a later
                    // write replaces them with what the outbound binding produces.
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingBinaryString)value;
        }

        [DataMember]
        public string Value
        {
            get =>
                _value;
            internal set
            {
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Only this assembly can set the name. The encoded bytes from the outbound binding
                // go into GarsanixBinaryValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixBinaryValue = e);
            }
        }
    }

    /// <summary>
    /// Int entity over scalar bindings with a public setter; the inbound raw form is a short.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PresetNumber (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PresetNumber : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    // An unchanged int returns before GarsanixScalarValue is touched, so the raw
                    // short kept is the one from the last change.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            set
            {
                // Example: Value is 2; writing 2 does nothing, writing 3 stores 3, notifies and
                // sends it.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Byte-array entity with a public setter, using the same binary bindings as PowerLog.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  ProgData (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ProgData : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingBinaryConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (byte[] garsanixValue, byte[] convertedValue)
                {
                    // When the stored array is null, only a null incoming array counts as
                    // unchanged. Example: stored null and incoming {0} fails both tests, so {0} is
                    // stored and a notice follows.
                    if (_value == convertedValue || (_value != null && _value.SequenceEqual(convertedValue)))
                        return;
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingBinaryConvNone)value;
        }

        [DataMember]
        public byte[] Value
        {
            get =>
                _value;
            set
            {
                // Example: stored {9,9}; writing the same array object returns on the reference
                // test, and writing a new {9,9} returns on SequenceEqual.
                if (_value == value || (_value != null && value != null && _value.SequenceEqual(value)))
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Public setter: the caller's array is kept and sent, and the encoded bytes go to
                // GarsanixBinaryValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixBinaryValue = e);
            }
        }
    }

    /// <summary>
    /// Int entity over scalar bindings with a public setter; the raw form of each reading is a
    /// short.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  ProgFlags (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ProgFlags : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    // The whole int is compared, so a reading that differs from the stored one in
                    // any single bit counts as a change.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            set
            {
                // A write equal to the stored int is dropped before the notice and before Parse.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Int entity over scalar bindings with a public setter.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  ProgModuleType (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ProgModuleType : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    // Equal readings are ignored, raw short included; a differing one replaces
                    // both values before the notice.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            set
            {
                // Example: Value is 0; writing 0 returns here, writing 1 stores, notifies and
                // sends 1.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// String entity like PresetName, but its setter is public.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  ProgName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ProgName : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryString _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryString _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private string _value;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = delegate (byte[] garsanixValue, string convertedValue)
                {
                    // Same ordinal string test as PresetName; a null reading over a null name is
                    // ignored.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingBinaryString)value;
        }

        [DataMember]
        public string Value
        {
            get =>
                _value;
            set
            {
                // Setting the name it already has sends nothing and raises no notice.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Public setter: the name is sent as bytes, and those bytes are kept in
                // GarsanixBinaryValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixBinaryValue = e);
            }
        }
    }

    /// <summary>
    /// Holds a bool whose raw form is a short; only this assembly can write Value.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  Protecting (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class Protecting : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBool _inboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBool _outboundBinding;

        [NonSerialized]
        [IgnoreDataMember]
        private bool _value;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingBool)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, bool convertedValue)
                {
                    // A bool has two states, so a notice follows only a flip; raw readings that
                    // convert to the current state are ignored along with their raw short.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingBool)value;
        }

        [DataMember]
        public bool Value
        {
            get =>
                _value;
            internal set
            {
                // Writing the current state does nothing; writing the other state stores it,
                // notifies, then sends it.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Holds a double over decibel bindings, like PowerGainReduction; only this assembly can write
    /// Value.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  ProtectionGain (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ProtectionGain : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingDecibels)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue)
                {
                    // An exactly equal double is ignored, raw short included; any other double,
                    // however close, replaces both.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingDecibels)value;
        }

        [DataMember]
        public double Value
        {
            get =>
                _value;
            internal set
            {
                // Dropped without notice or send when the double is exactly equal to the stored
                // one.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Holds an int whose raw form is a short; only this assembly can write Value.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PsuDangerTemperatureCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PsuDangerTemperatureCounter : EntityBase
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
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, int convertedValue)
                {
                    // Example: stored 5; a reading of 5 is ignored, a reading of 6 stores 6, its
                    // raw short, then notifies.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingScalarConvNone)value;
        }

        [DataMember]
        public int Value
        {
            get =>
                _value;
            internal set
            {
                // An equal int returns here, so repeated writes of the same count send nothing.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }

    /// <summary>
    /// Holds a double over Log bindings; only this assembly can write Value.
    /// </summary>
    [DataContract(Namespace = "Daltetia.Data")]
    [Serializable]
    [DebuggerDisplay(@"{Value}  PsuFanSpeed (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class PsuFanSpeed : EntityBase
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

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get =>
                _inboundBinding;
            set
            {
                _inboundBinding = (InboundBindingLog)value;
                _inboundBinding.ReceiveConvertedValue = delegate (short garsanixValue, double convertedValue)
                {
                    // Exact double comparison; a reading equal to the stored one leaves
                    // GarsanixScalarValue at its earlier raw short.
                    if (_value == convertedValue)
                        return;
                    _value = convertedValue;
                    GarsanixScalarValue = garsanixValue;
                    NotifyPropertyChanged(nameof(Value));
                };
            }
        }

        public override OutboundBindingBase OutboundBinding
        {
            get =>
                _outboundBinding;
            set =>
                _outboundBinding = (OutboundBindingLog)value;
        }

        [DataMember]
        public double Value
        {
            get =>
                _value;
            internal set
            {
                // An exactly equal double is dropped; any change is stored, announced, then sent.
                if (_value == value)
                    return;
                _value = value;
                NotifyPropertyChanged(nameof(Value));
                // Only this assembly can write this value. The callback stores the Log-encoded
                // form in GarsanixScalarValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, e => GarsanixScalarValue = e);
            }
        }
    }
}
