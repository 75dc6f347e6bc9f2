using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daltetia.Data {
	///   <summary>
	/// PsuFanUnderspeedFastCounter
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuFanUnderspeedFastCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuFanUnderspeedFastCounter : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only an InboundBindingScalarConvNone is accepted. Another binding type throws
				// InvalidCastException, and null passes the cast but throws NullReferenceException
				// when the handler is attached below.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				// The handler writes the field directly instead of going through Value, so a value
				// reported by the device is stored and announced but never parsed and sent back
				// out through the outbound binding. Assigning the handler replaces any handler the
				// binding held before.
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					// An unchanged value returns before GarsanixScalarValue is stored, so
					// GarsanixScalarValue keeps the protocol value of the last change. The field is
					// set before the notification so listeners read the new value.
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    // Only an OutboundBindingScalarConvNone or null is accepted. With null, Value changes
		    // locally and nothing is sent. This property is not a data member, so a copy made by
		    // the data contract serializer has no outbound binding until one is set.
		    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is internal, so code outside this assembly cannot write the counter. From
			// outside, it changes only through the inbound handler.
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    // A repeated value returns early, so nothing is notified or sent. Listeners are
  			    // told before the send. The callback passed to Parse stores the protocol value it
  			    // receives in GarsanixScalarValue.
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuFanUnderspeedSlowCounter
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuFanUnderspeedSlowCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuFanUnderspeedSlowCounter : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// The rules of PsuFanUnderspeedFastCounter apply here. A non-null
				// InboundBindingScalarConvNone is required, and device values are not sent back
				// out.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is internal, so only this assembly, or the device through the inbound
			// handler, changes the counter.
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuOverCurrentName
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuOverCurrentName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuOverCurrentName : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private string _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingBinaryString is accepted. A null binding fails
				// when the handler is attached.
				_inboundBinding = (InboundBindingBinaryString)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					// String == compares content, so the same text in a new instance is no change,
					// while null and an empty string are different values. For this text entity
					// the protocol value is kept in GarsanixBinaryValue, not GarsanixScalarValue.
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixBinaryValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    // Null is accepted, and then Value changes are kept locally and not sent.
		    set { _outboundBinding = (OutboundBindingBinaryString)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public string Value {
			get { return _value; }
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    // The same content comparison applies here, so assigning null over an empty
  			    // string, or the reverse, notifies and sends.
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuPowerFaultName
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuPowerFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuPowerFaultName : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private string _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// The rules of PsuOverCurrentName apply here: a non-null
				// InboundBindingBinaryString, content comparison, and the protocol value kept in
				// GarsanixBinaryValue.
				_inboundBinding = (InboundBindingBinaryString)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixBinaryValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingBinaryString)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public string Value {
			get { return _value; }
			// The setter is internal, so the name is written only from this assembly or by the
			// device.
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuPowerName
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuPowerName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuPowerName : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private string _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// The rules of PsuOverCurrentName apply here: a non-null
				// InboundBindingBinaryString, content comparison, and the protocol value kept in
				// GarsanixBinaryValue.
				_inboundBinding = (InboundBindingBinaryString)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixBinaryValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingBinaryString)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public string Value {
			get { return _value; }
			// The setter is internal, so the name is written only from this assembly or by the
			// device.
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuShutdownFaultName
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuShutdownFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuShutdownFaultName : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingBinaryString _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingBinaryString _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private string _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// The rules of PsuOverCurrentName apply here: a non-null
				// InboundBindingBinaryString, content comparison, and the protocol value kept in
				// GarsanixBinaryValue.
				_inboundBinding = (InboundBindingBinaryString)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixBinaryValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingBinaryString)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public string Value {
			get { return _value; }
			// The setter is internal, so the name is written only from this assembly or by the
			// device.
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuTemperature
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuTemperature (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuTemperature : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingTempDegrees _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingTempDegrees _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private double _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingTempDegrees is accepted. A null binding fails when
				// the handler is attached.
				_inboundBinding = (InboundBindingTempDegrees)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					// The comparison is exact, so any difference at all counts as a change. NaN
					// never equals itself, so a NaN reading notifies every time it arrives.
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingTempDegrees)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public double Value {
			get { return _value; }
			// The setter is internal. It uses the same exact comparison as the inbound handler, so
			// assigning NaN again notifies and sends again.
			internal set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// PsuTemperatureLog
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  PsuTemperatureLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class PsuTemperatureLog : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingBinaryConvNone _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingBinaryConvNone _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private byte[] _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingBinaryConvNone is accepted. A null binding fails
				// when the handler is attached.
				_inboundBinding = (InboundBindingBinaryConvNone)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue || (_value != null && convertedValue != null && _value.SequenceEqual(convertedValue))) {
						// No property value change, don't notify VM
						return;
					}
					// Two nulls or the same array instance match by reference, two distinct arrays
					// match when their bytes are equal in order, and null against any array, even
					// an empty one, counts as a change. Example: holding {1, 2}, a new {1, 2} is
					// no change, while {1, 2, 3} is a change.
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixBinaryValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public byte[] Value {
			get { return _value; }
			// The setter is internal. It uses the same content comparison as the inbound handler,
			// so a new array with equal bytes notifies nothing and sends nothing.
			internal set {
				// Check for equality
				if (_value == value || (_value != null && value != null && _value.SequenceEqual(value))) {
					// No property value change, don't notify VM
					return;
				}
  			    // The array is stored by reference, so the caller's array itself becomes the held
  			    // value.
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// Restart
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  Restart (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class Restart : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingBool _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingBool _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private bool _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingBool is accepted. A restart flag reported by the
				// device is stored without being sent back.
				_inboundBinding = (InboundBindingBool)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingBool)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public bool Value {
			get { return _value; }
			// The setter is public, unlike the setters of the Psu entities, so the user interface
			// can write it. Setting true while the value is already true sends nothing. The value
			// must first change, locally or from the device, before the next send.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteAesTrim
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteAesTrim (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteAesTrim : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingDecibels _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private double _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingDecibels is accepted. Values compare exactly, so
				// NaN always counts as a change.
				_inboundBinding = (InboundBindingDecibels)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public double Value {
			get { return _value; }
			// The setter is public, so the user interface can set the trim. Because the comparison
			// is exact, any difference, however small, sends a new value.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteDanteSource
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteDanteSource (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteDanteSource : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingEnumSelect is accepted. A null binding fails when
				// the handler is attached.
				_inboundBinding = (InboundBindingEnumSelect)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingEnumSelect)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is public, so the user interface can select the source. The int is handed
			// to Parse as given.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteDanteTrim
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteDanteTrim (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteDanteTrim : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingDecibels _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingDecibels _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private double _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// The rules of RouteAesTrim apply here: a non-null InboundBindingDecibels and
				// exact comparison, so NaN always counts as a change.
				_inboundBinding = (InboundBindingDecibels)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingDecibels)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public double Value {
			get { return _value; }
			// The setter is public. It uses the same exact comparison as RouteAesTrim, so any
			// difference sends a new value.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteHideSource
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteHideSource (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteHideSource : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingScalarConvNone _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingScalarConvNone _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingScalarConvNone is accepted. A null binding fails
				// when the handler is attached.
				_inboundBinding = (InboundBindingScalarConvNone)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is public, unlike the Psu counters that use the same binding types, so
			// the user interface can write it.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteInputAuto
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteInputAuto (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteInputAuto : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingEnumSelect is accepted. Device values are stored
				// without being sent back.
				_inboundBinding = (InboundBindingEnumSelect)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingEnumSelect)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is public, so the user interface can write it. A repeated value sends
			// nothing.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteInputFalloverSpeed
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteInputFalloverSpeed (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteInputFalloverSpeed : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingEnumSelect is accepted. Device values are stored
				// without being sent back.
				_inboundBinding = (InboundBindingEnumSelect)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingEnumSelect)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is public, so the user interface can write it. A repeated value sends
			// nothing.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
	///   <summary>
	/// RouteInputFalloverStyle
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "Daltetia.Data")]
	[System.Diagnostics.DebuggerDisplay("{Value}  RouteInputFalloverStyle (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
	public sealed class RouteInputFalloverStyle : EntityBase {

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private InboundBindingEnumSelect _inboundBinding;

		///   <summary>
		///   Specific ICommProtocolMethod instance for this method
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private OutboundBindingEnumSelect _outboundBinding;		
		
		/// <summary>
		/// Property value
		/// </summary>
		[NonSerialized, IgnoreDataMember]
		private int _value;
		
		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public override InboundBindingBase InboundBinding {
			get { return _inboundBinding; }
			set {
				// Only a non-null InboundBindingEnumSelect is accepted. Device values are stored
				// without being sent back.
				_inboundBinding = (InboundBindingEnumSelect)value;
				_inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) => {
					// Check for equality
					if (_value == convertedValue) {
						// No property value change, don't notify VM
						return;
					}
					_value = convertedValue;
					
					// Save the GARSANIX scalar value
					GarsanixScalarValue = garsanixValue;

					// Notify PropertyChanged
					NotifyPropertyChanged("Value");
				};
			}
		}

		public override OutboundBindingBase OutboundBinding {
			get { return _outboundBinding; }
		    set { _outboundBinding = (OutboundBindingEnumSelect)value; }
		}

		/// <summary>
		/// Property Name (Dictionary key): Value 
		/// </summary>
		[DataMember]
		public int Value {
			get { return _value; }
			// The setter is public, so the user interface can write it. A repeated value sends
			// nothing.
			set {
				// Check for equality
				if (_value == value) {
					// No property value change, don't notify VM
					return;
				}
  			    _value = value;
				// Notify PropertyChanged
				NotifyPropertyChanged("Value");

				// Send the associated method, if any data bindings are established
                if (_outboundBinding != null) _outboundBinding.Parse(value, this.ObjectNumber, this.MethodNumber, this.MethodDataType, this.LayerNumber, garsanixValue => GarsanixScalarValue = garsanixValue);
			}
		}
	}
}
