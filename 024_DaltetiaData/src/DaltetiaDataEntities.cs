/*
 * Defines sealed parameter entities that each hold one typed value (an integer, a double, a
 * boolean, a string or a byte array) and keep it in step with a pair of binding objects. Values
 * arrive through the inbound binding. Assigning InboundBinding installs a callback that stores the
 * converted value, records the raw wire form in GarsanixScalarValue or GarsanixBinaryValue, and
 * raises a Value change notification. Values leave through the Value setter, which stores the
 * value, notifies, and then passes it to the outbound binding's Parse together with ObjectNumber,
 * MethodNumber, MethodDataType and LayerNumber. Both paths skip all work when the value is
 * unchanged, and the inbound path never calls Parse.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
        #region StereoLink Entity

        /// <summary>
        /// Integer parameter served by the EnumSelect binding pair. Its Value setter is public, so
        /// code outside the assembly can drive outbound parsing directly.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  StereoLink (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class StereoLink : EntityBase
        {
            #region Fields
            /// <summary>
            /// Held as the concrete binding type so the setter can reach ReceiveConvertedValue.
            /// NonSerialized and IgnoreDataMember keep the binding object out of both binary and
            /// data-contract serialization.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingEnumSelect _inboundBinding;

            /// <summary>
            /// Stays null until OutboundBinding is assigned. While it is null, the Value setter
            /// only stores and notifies, because the Parse call is guarded by the null-conditional
            /// operator.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingEnumSelect _outboundBinding;

            /// <summary>
            /// Each field in this class is excluded from serialization, so the value travels only
            /// through the Value property that is marked as a data member.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Int32 _value;
            #endregion

            #region Properties
	        /// <summary>
	        /// The backing field is ignored, so a data-contract serializer reads and writes the
	        /// binding through this property, and setting it always runs the callback setup below.
	        /// </summary>
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // The argument must be a non-null InboundBindingEnumSelect. Any other binding
                    // type throws InvalidCastException at the cast. A null passes the cast but
                    // then fails on the member access in the next statement.
                    _inboundBinding = (InboundBindingEnumSelect)value;
                    // Plain assignment replaces any callback already on the binding, so one
                    // binding instance feeds only the entity it was last assigned to.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // The field is written directly rather than through Value, so a
                            // received value never reaches the outbound binding and is not sent
                            // back. A converted value equal to the held one returns early, so
                            // GarsanixScalarValue keeps its old raw value even when the raw value
                            // differs.
                            GarsanixScalarValue = garsanixValue;
                            // The wire value is stored before this notification, so listeners on
                            // the inbound path already see the new GarsanixScalarValue.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    /// <summary>
		    /// Unlike InboundBinding, this property has no DataMember attribute, so it is not part
		    /// of the data contract.
		    /// </summary>
		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null is accepted and turns outbound parsing off. Any binding that is not an
			    // OutboundBindingEnumSelect fails the cast.
			    set { _outboundBinding = (OutboundBindingEnumSelect)value; }
            }
            
            /// <summary>
            /// Example: with 5 held, setting 5 returns at once, with no notification and no Parse.
            /// Setting 7 stores 7, notifies, and then offers 7 to Parse.
            /// </summary>
            [DataMember]
            public Int32 Value
            {
                get { return this._value; }
                set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Listeners are notified before Parse runs, so during this notification
                    // GarsanixScalarValue still holds the previous wire value. The inbound path uses
                    // the opposite order.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region StereoLinkHide Entity

        /// <summary>
        /// Integer parameter using the no-conversion scalar binding pair. Its Value setter is
        /// public.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  StereoLinkHide (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class StereoLinkHide : EntityBase
        {
            #region Fields
            /// <summary>
            /// Received values reach this entity only after InboundBinding has been assigned,
            /// because the receive callback is attached in that setter alone.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingScalarConvNone _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingScalarConvNone _outboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private Int32 _value;
            #endregion

            #region Properties
	        /// <summary>
	        /// Serialized through this property because the field is ignored. A deserialized
	        /// binding therefore gets its callback attached as well.
	        /// </summary>
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingScalarConvNone. Another binding type
                    // throws at the cast, and null fails on the next statement.
                    _inboundBinding = (InboundBindingScalarConvNone)value;
                    // Replaces any earlier callback on this binding.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Writing the field bypasses Parse, so received values are not echoed
                            // back. An equal converted value leaves GarsanixScalarValue unchanged.
                            GarsanixScalarValue = garsanixValue;
                            // Raised only after both the field and GarsanixScalarValue are
                            // updated, so handlers read a consistent pair.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables outbound parsing. Other binding types fail the cast.
			    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
            }
            
            /// <summary>
            /// Uses plain integer equality. For example, 0 to 0 is skipped, while 0 to -1 is
            /// stored, notified and offered to Parse.
            /// </summary>
            [DataMember]
            public Int32 Value
            {
                get { return this._value; }
                set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Notification comes before Parse, so listeners see the old GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region SubnetCidr Entity

        /// <summary>
        /// Integer parameter with the no-conversion scalar binding pair and a public Value setter,
        /// the same shape as StereoLinkHide.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  SubnetCidr (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class SubnetCidr : EntityBase
        {
            #region Fields
            /// <summary>
            /// Set only through InboundBinding, which also wires this binding's receive callback
            /// back to this instance.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingScalarConvNone _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingScalarConvNone _outboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private Int32 _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // A non-null InboundBindingScalarConvNone is required here. Other types throw
                    // at the cast.
                    _inboundBinding = (InboundBindingScalarConvNone)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Assigned to the field rather than through Value, so a received
                            // integer is never passed to Parse and is not echoed outward. When the
                            // converted value matches the held one, the early return leaves the
                            // previous raw value in place.
                            GarsanixScalarValue = garsanixValue;
                            // Raised after GarsanixScalarValue is updated, so handlers that read
                            // it see the newly received raw value.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // A null binding is allowed and means Value changes are stored and notified but
			    // never parsed.
			    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
            }
            
            /// <summary>
            /// The public setter makes this the entry point for outgoing changes, and the inbound
            /// callback writes the field directly instead.
            /// </summary>
            [DataMember]
            public Int32 Value
            {
                get { return this._value; }
                set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Listeners see the new integer while GarsanixScalarValue still holds the
                    // previous raw form, because Parse runs only afterwards.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region SupplyCurrentLog Entity

        /// <summary>
        /// Byte-array parameter with the no-conversion binary binding pair. Its Value setter is
        /// internal, so code outside the assembly cannot assign Value directly.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  SupplyCurrentLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class SupplyCurrentLog : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBinaryConvNone _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBinaryConvNone _outboundBinding;

            /// <summary>
            /// Holds the last stored array by reference. Anyone reading Value shares that same
            /// array instance.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Byte[] _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingBinaryConvNone. Other binding types throw
                    // at the cast.
                    _inboundBinding = (InboundBindingBinaryConvNone)value;
                    // The receive check tests reference identity first and then contents. With {1,
                    // 2} held, a fresh received {1, 2} makes SequenceEqual true and nothing
                    // changes. A received {1, 3} replaces the array and notifies.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue || (this._value != null && this._value.SequenceEqual(convertedValue) ))
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // The received array is kept by reference, and the raw bytes go to
                            // GarsanixBinaryValue rather than the scalar slot.
                            GarsanixBinaryValue = garsanixValue;
                            // Handlers of this notification see the new bytes and the new
                            // GarsanixBinaryValue together.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null turns off outbound parsing for this entity.
			    set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
            }
            
            /// <summary>
            /// This setter checks the incoming array for null before calling SequenceEqual. Setting
            /// null over a held array therefore counts as a change: it stores null, notifies, and
            /// passes null to Parse.
            /// </summary>
            [DataMember]
            public Byte[] Value
            {
                get { return this._value; }
                // Stores the caller's array without copying it. Setting the same array again after
                // changing its contents counts as equal and is ignored. A null and a held array
                // count as different.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value || (this._value != null && value != null && this._value.SequenceEqual( value)))
                        return;

                    // set the private field
                    this._value = value;
                    // Notification comes before Parse fills GarsanixBinaryValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixBinaryValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region SupplyLog Entity

        /// <summary>
        /// Byte-array parameter with the same shape as SupplyCurrentLog: binary no-conversion
        /// bindings, arrays kept by reference, and an internal Value setter.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  SupplyLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class SupplyLog : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBinaryConvNone _inboundBinding;

            /// <summary>
            /// Its Parse callback fills GarsanixBinaryValue, the same slot that the inbound
            /// callback writes.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBinaryConvNone _outboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private Byte[] _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // A non-null InboundBindingBinaryConvNone is required. Other types throw at
                    // the cast.
                    _inboundBinding = (InboundBindingBinaryConvNone)value;
                    // The callback is assigned rather than added. If this binding is later given
                    // to another entity, it stops updating this one.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue || (this._value != null && this._value.SequenceEqual(convertedValue) ))
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // The array is kept by reference, and the raw bytes go to
                            // GarsanixBinaryValue.
                            GarsanixBinaryValue = garsanixValue;
                            // Notifies only after GarsanixBinaryValue holds the received raw
                            // bytes.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
            }
            
            [DataMember]
            public Byte[] Value
            {
                get { return this._value; }
                // Example: with {0x01} held, setting a new array {0x01} leaves everything as it
                // is. Setting {0x02} stores that array itself, notifies, and hands it to Parse.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value || (this._value != null && value != null && this._value.SequenceEqual( value)))
                        return;

                    // set the private field
                    this._value = value;
                    // Raised before Parse, so GarsanixBinaryValue still reflects the previous
                    // bytes during this notification.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixBinaryValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region SupplyVoltsPeak Entity

        /// <summary>
        /// Double parameter served by the Log binding pair. Its Value setter is internal.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  SupplyVoltsPeak (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class SupplyVoltsPeak : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingLog _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingLog _outboundBinding;

            /// <summary>
            /// Compared with ==, so the usual double rules apply. A change between 0.0 and -0.0 is
            /// skipped because they are equal. NaN never equals itself, so storing NaN again
            /// notifies again each time.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Double _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Needs a non-null InboundBindingLog. Other binding types throw at the cast.
                    _inboundBinding = (InboundBindingLog)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Stored only when the converted double differs. For example, with 2.5
                            // held, a received 2.5 that came from a different raw value keeps the
                            // old raw value.
                            GarsanixScalarValue = garsanixValue;
                            // Fires after GarsanixScalarValue is updated, so the inbound
                            // notification carries the new raw value.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables outbound parsing. Types other than OutboundBindingLog fail the
			    // cast.
			    set { _outboundBinding = (OutboundBindingLog)value; }
            }
            
            [DataMember]
            public Double Value
            {
                get { return this._value; }
                // Internal, so code outside the assembly can read the value but cannot assign it.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Fires before Parse, so listeners still see the earlier GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region TemperatureFaultName Entity

        /// <summary>
        /// String parameter using the BinaryString binding pair. Its raw form is kept in
        /// GarsanixBinaryValue, and the Value setter is internal.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  TemperatureFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class TemperatureFaultName : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBinaryString _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBinaryString _outboundBinding;

            /// <summary>
            /// String == compares contents ordinally. A new instance with the same characters
            /// counts as unchanged, and null equals only null.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private String _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingBinaryString. Another binding type throws
                    // at the cast.
                    _inboundBinding = (InboundBindingBinaryString)value;
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Text entities keep their raw form in GarsanixBinaryValue, not in the
                            // scalar slot.
                            GarsanixBinaryValue = garsanixValue;
                            // Raised after both the text and GarsanixBinaryValue have been
                            // replaced.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Accepts null, which leaves text changes stored and notified but not parsed.
			    set { _outboundBinding = (OutboundBindingBinaryString)value; }
            }
            
            [DataMember]
            public String Value
            {
                get { return this._value; }
                // Example: with "A" held, setting "A" does nothing. Setting "B" stores it,
                // notifies, and then offers "B" to Parse. Setting null over held text counts as a
                // change.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Raised before Parse, so GarsanixBinaryValue still holds the previous raw
                    // form.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixBinaryValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region TemperatureGainReduction Entity

        /// <summary>
        /// Double parameter using the Decibels binding pair. Value holds the binding's converted
        /// double, and the other callback argument goes to GarsanixScalarValue. The Value setter is
        /// internal.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  TemperatureGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class TemperatureGainReduction : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingDecibels _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingDecibels _outboundBinding;

            /// <summary>
            /// Double equality governs change detection, so NaN always counts as a change and
            /// signed zeros do not.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Double _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // A non-null InboundBindingDecibels is required. Other types throw at the
                    // cast.
                    _inboundBinding = (InboundBindingDecibels)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Skipped entirely when the converted double is unchanged, even if the
                            // raw value differs.
                            GarsanixScalarValue = garsanixValue;
                            // Fires with the new raw value already in place.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables parsing. Other binding types fail the cast.
			    set { _outboundBinding = (OutboundBindingDecibels)value; }
            }
            
            [DataMember]
            public Double Value
            {
                get { return this._value; }
                // Internal setter. Outside the assembly the value changes only by other routes,
                // such as the inbound callback.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Listeners run before Parse and see the old GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region TemperatureLog Entity

        /// <summary>
        /// Byte-array parameter with the no-conversion binary bindings and an internal setter, the
        /// same shape as SupplyLog.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  TemperatureLog (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class TemperatureLog : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBinaryConvNone _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBinaryConvNone _outboundBinding;

            /// <summary>
            /// Stores arrays by reference, so a caller that mutates the array it passed in also
            /// changes what Value returns.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Byte[] _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingBinaryConvNone. Other types throw at the
                    // cast.
                    _inboundBinding = (InboundBindingBinaryConvNone)value;
                    // The receive callback accepts a new array only if it is a different reference
                    // with different contents from the held one.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue || (this._value != null && this._value.SequenceEqual(convertedValue) ))
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // This byte-array entity stores its binary raw form, not a scalar.
                            GarsanixBinaryValue = garsanixValue;
                            // Handlers see the new array and the new raw bytes together.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
            }
            
            [DataMember]
            public Byte[] Value
            {
                get { return this._value; }
                // Example: with {7, 8} held, a new array {7, 8} is ignored. A new {7, 9} is
                // stored, notified, and offered to Parse.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value || (this._value != null && value != null && this._value.SequenceEqual( value)))
                        return;

                    // set the private field
                    this._value = value;
                    // Raised before Parse updates GarsanixBinaryValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixBinaryValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region TemperatureName Entity

        /// <summary>
        /// String parameter with the BinaryString binding pair and an internal Value setter, the
        /// same shape as TemperatureFaultName.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  TemperatureName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class TemperatureName : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBinaryString _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBinaryString _outboundBinding;

            /// <summary>
            /// Compared by string contents. An empty string and null count as different values.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private String _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingBinaryString. Other binding types throw at
                    // the cast.
                    _inboundBinding = (InboundBindingBinaryString)value;
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Kept unchanged when the received text equals the held text, whatever
                            // the raw bytes are.
                            GarsanixBinaryValue = garsanixValue;
                            // Raised after the raw bytes are stored.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null turns off outbound parsing.
			    set { _outboundBinding = (OutboundBindingBinaryString)value; }
            }
            
            [DataMember]
            public String Value
            {
                get { return this._value; }
                // Example: with "X" held, setting a separately built "X" returns early. Setting
                // "Y" stores it, notifies, and then offers it to Parse.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // During this notification GarsanixBinaryValue still holds the old raw form.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixBinaryValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region TemperaturePercent Entity

        /// <summary>
        /// Double parameter using the Percent binding pair. Its Value setter is public.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  TemperaturePercent (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class TemperaturePercent : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingPercent _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingPercent _outboundBinding;

            /// <summary>
            /// Change detection uses double ==, so NaN always counts as new and a change between
            /// 0.0 and -0.0 is skipped.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Double _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingPercent. Other types throw at the cast.
                    _inboundBinding = (InboundBindingPercent)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Written only when the converted double changes. The inbound path
                            // never calls Parse.
                            GarsanixScalarValue = garsanixValue;
                            // Fires with the new raw value already stored.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables outbound parsing. Types other than OutboundBindingPercent fail the
			    // cast.
			    set { _outboundBinding = (OutboundBindingPercent)value; }
            }
            
            /// <summary>
            /// Example: with 50.0 held, setting 50.0 returns. Setting 75.5 stores it, notifies, and
            /// offers 75.5 to Parse.
            /// </summary>
            [DataMember]
            public Double Value
            {
                get { return this._value; }
                set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Notification comes before Parse, so listeners see the old GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region VhfFaultName Entity

        /// <summary>
        /// String parameter with the BinaryString binding pair and an internal Value setter.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  VhfFaultName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class VhfFaultName : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBinaryString _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBinaryString _outboundBinding;

            /// <summary>
            /// Compared with ordinal string equality. Null and empty are distinct.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private String _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // A non-null InboundBindingBinaryString is required. Other types throw at the
                    // cast.
                    _inboundBinding = (InboundBindingBinaryString)value;
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Raw bytes go to GarsanixBinaryValue only when the text actually
                            // changes.
                            GarsanixBinaryValue = garsanixValue;
                            // Notifies after both the text and the raw bytes are in place.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables parsing of text changes.
			    set { _outboundBinding = (OutboundBindingBinaryString)value; }
            }
            
            [DataMember]
            public String Value
            {
                get { return this._value; }
                // Internal, so code outside the assembly only reads this value.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Raised before Parse, so the previous GarsanixBinaryValue is still visible to
                    // handlers.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixBinaryValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region WatchdogResetCounter Entity

        /// <summary>
        /// Integer parameter with the no-conversion scalar binding pair. Its Value setter is
        /// internal.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  WatchdogResetCounter (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class WatchdogResetCounter : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingScalarConvNone _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingScalarConvNone _outboundBinding;

            /// <summary>
            /// Compared with integer equality. Storing the same count again changes nothing and
            /// sends nothing.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Int32 _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingScalarConvNone. Other types throw at the
                    // cast.
                    _inboundBinding = (InboundBindingScalarConvNone)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Written only on a real change in the integer.
                            GarsanixScalarValue = garsanixValue;
                            // Notifies with the new raw value already stored.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables outbound parsing.
			    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
            }
            
            [DataMember]
            public Int32 Value
            {
                get { return this._value; }
                // Example: with 3 held, setting 3 returns. Setting 4 stores it, notifies, and
                // offers 4 to Parse.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Listeners see the new count before Parse updates GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region Wink Entity

        /// <summary>
        /// Boolean parameter. Its wire form goes to GarsanixScalarValue, and its Value setter is
        /// public.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  Wink (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class Wink : EntityBase
        {
            #region Fields
            /// <summary>
            /// Set through InboundBinding, which also wires the boolean receive callback to this
            /// instance.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingBool _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingBool _outboundBinding;

            /// <summary>
            /// A boolean has only two states, so each accepted change is a flip between false and
            /// true.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Boolean _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // Requires a non-null InboundBindingBool. Other binding types throw at the
                    // cast.
                    _inboundBinding = (InboundBindingBool)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Stored only when the received boolean differs from the held one.
                            GarsanixScalarValue = garsanixValue;
                            // Fires after GarsanixScalarValue is updated.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null is accepted and disables outbound parsing.
			    set { _outboundBinding = (OutboundBindingBool)value; }
            }
            
            /// <summary>
            /// Example: with false held, setting true stores it, notifies, and offers true to
            /// Parse. Setting true again returns at once.
            /// </summary>
            [DataMember]
            public Boolean Value
            {
                get { return this._value; }
                set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Notification comes before Parse, so listeners see the old GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion

        #region WorstAlarm Entity

        /// <summary>
        /// Integer parameter with the no-conversion scalar binding pair. Its Value setter is
        /// internal.
        /// </summary>
        [Serializable]
        [DataContract(Namespace = "Daltetia.Data")]
        [DebuggerDisplay("{Value}  WorstAlarm (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
        public sealed class WorstAlarm : EntityBase
        {
            #region Fields
            [NonSerialized]
            [IgnoreDataMember]
            private InboundBindingScalarConvNone _inboundBinding;

            [NonSerialized]
            [IgnoreDataMember]
            private OutboundBindingScalarConvNone _outboundBinding;

            /// <summary>
            /// Compared with integer equality before any store, notification or parse.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            private Int32 _value;
            #endregion

            #region Properties
	        [DataMember]
	        public override InboundBindingBase InboundBinding {
                get { return _inboundBinding; }
                set
                {
                    // A non-null InboundBindingScalarConvNone is required. Other types throw at
                    // the cast.
                    _inboundBinding = (InboundBindingScalarConvNone)value;
                    // Replaces any earlier callback.
                    _inboundBinding.ReceiveConvertedValue = 
                    ( 
                        (garsanixValue, convertedValue) =>
                        {
                            // are they equal? then don't change anything
                            if (this._value == convertedValue)
                                return;
    
                            // set the private field
                            this._value = convertedValue;
                            // Written only when the converted integer changes. A new raw value
                            // with the same integer is dropped.
                            GarsanixScalarValue = garsanixValue;
                            // Raised with the raw value already updated.
                            NotifyPropertyChanged("Value");
                        }
                    );
                }
            }

		    public override OutboundBindingBase OutboundBinding
		    {
			    get { return _outboundBinding; }
			    // Null disables parsing. Other binding types fail the cast.
			    set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
            }
            
            [DataMember]
            public Int32 Value
            {
                get { return this._value; }
                // Internal, so code outside the assembly can read this value but not assign it.
                internal set
                {
                    // are they equal? then don't change anything
                    if (this._value == value)
                        return;

                    // set the private field
                    this._value = value;
                    // Raised before Parse, so handlers still see the previous GarsanixScalarValue.
                    NotifyPropertyChanged("Value");

                    // may parse to GARSANIX format for sending
                    _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => { GarsanixScalarValue = garsanixValue; });
                }
            }
            #endregion
        }

        #endregion
    
}
