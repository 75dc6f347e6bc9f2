/*
 * Stores an int value and its short raw form for one object/method/layer address, synchronised
 * through a pair of scalar bindings. Incoming data reaches the entity through the callback
 * installed on the inbound binding. The callback stores the int and the short, then notifies
 * listeners. Public assignments to Value notify listeners and hand the int to Parse. Parse's
 * callback writes back the raw short.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  LpfHideShape (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class LpfHideShape : EntityBase
    {
        [NonSerialized, IgnoreDataMember]
        private InboundBindingScalarConvNone _inboundBinding;

        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                // Any binding type other than this one makes the cast throw InvalidCastException.
                _inboundBinding = (InboundBindingScalarConvNone)value;
                _inboundBinding.ReceiveConvertedValue = delegate(short garsanixValue, int convertedValue) 
                { 
                    // Equal ints return at once. A new raw short that converts to the held int is
                    // therefore not stored.
                    if (_value == convertedValue)
                        return;

                    // Writing the field instead of Value keeps incoming data from reaching Parse.
                    _value = convertedValue; 
                    GarsanixScalarValue = garsanixValue; 
                    NotifyPropertyChanged("Value"); 
                }; 
            }
        }

        [NonSerialized, IgnoreDataMember]
        private OutboundBindingScalarConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingScalarConvNone)value; }
        }

        [NonSerialized, IgnoreDataMember]
        private int _value;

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
}
