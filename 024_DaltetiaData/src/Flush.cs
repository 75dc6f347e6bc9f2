/*
 * Keeps a byte array for one object, method and layer address in step with the device in both
 * directions. Readings come in through the callback that the InboundBinding setter attaches, and
 * they update the field and GarsanixBinaryValue. Writes go through the Value setter, which
 * notifies listeners and then hands the bytes to the outbound binding. Arrays with the same
 * contents count as no change in both directions.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Diagnostics;

namespace Daltetia.Data
{
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  Flush (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    [Serializable]
    public sealed class Flush : EntityBase
    {
        [NonSerialized]
        [IgnoreDataMember]
        private InboundBindingBinaryConvNone _inboundBinding;

        /// <summary>
        /// Assigning this data member, including during deserialization, attaches the callback
        /// again. The value must be a non-null InboundBindingBinaryConvNone: any other binding type
        /// fails the cast, and null fails when the callback is assigned.
        /// </summary>
        [DataMember]
        public override InboundBindingBase InboundBinding
        {
            get { return _inboundBinding; }
            set
            {
                _inboundBinding = (InboundBindingBinaryConvNone)value;
                _inboundBinding.ReceiveConvertedValue = (garsanixValue, convertedValue) =>
                {
                    if (_value == convertedValue || _value != null && _value.SequenceEqual(convertedValue)) return;
                    // The callback writes the field instead of calling Value, so an incoming
                    // reading does not run the outbound Parse.
                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged("Value");     
                };
            }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private OutboundBindingBinaryConvNone _outboundBinding;

        public override OutboundBindingBase OutboundBinding
        {
            get { return _outboundBinding; }
            set { _outboundBinding = (OutboundBindingBinaryConvNone)value; }
        }
        [NonSerialized]
        [IgnoreDataMember]
        private byte[] _value;

        [DataMember]
        public byte[] Value { get { return _value; } set { 
            
            // A null array and a non-null array count as different. When the contents
            // are equal, nothing is sent to the device.
            if (_value == value || _value != null && value != null && _value.SequenceEqual(value)) return;
            _value = value;
            // The listener is notified before Parse runs. GarsanixBinaryValue is updated only when
            // the binding invokes the callback.
            NotifyPropertyChanged("Value"); _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, (garsanixValue) => GarsanixBinaryValue = garsanixValue);} }
    }
}
