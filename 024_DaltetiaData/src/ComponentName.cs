/*
 * Keeps a string Value in step with a raw byte array in GarsanixBinaryValue. Text converted from
 * bytes by the inbound binding arrives in the callback installed by the InboundBinding setter.
 * Text written locally is passed to the outbound binding's Parse, which hands back the bytes it
 * produced. Each path raises "Value" only when the text changes.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Daltetia.Data {
    /// <summary>
    /// Text carried as bytes through the BinaryString bindings, so the raw side is GarsanixBinaryValue
    /// rather than GarsanixScalarValue.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Daltetia.Data")]
    [DebuggerDisplay("{Value}  ComponentName (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
    public sealed class ComponentName : EntityBase {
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
        public override InboundBindingBase InboundBinding {
            get => _inboundBinding;
            set {
                _inboundBinding = (InboundBindingBinaryString)value;
                _inboundBinding.ReceiveConvertedValue = delegate (byte[] garsanixValue, string convertedValue) {
                    // String equality compares contents, so identical text in a new string is
                    // ignored. Null and the empty string count as different.
                    if (_value == convertedValue)
                        return;

                    _value = convertedValue;
                    GarsanixBinaryValue = garsanixValue;
                    NotifyPropertyChanged("Value");
                };
            }
        }

        public override OutboundBindingBase OutboundBinding {
            get => _outboundBinding;
            set => _outboundBinding = (OutboundBindingBinaryString)value;
        }

        [DataMember]
        public string Value {
            get => _value;
            set {
                // This uses the same comparison as the inbound path, so assigning null over
                // existing text is a change that notifies and is passed to Parse.
                if (_value == value)
                    return;

                _value = value;
                NotifyPropertyChanged("Value");
                // Parse's callback stores the bytes it produces in GarsanixBinaryValue.
                _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, delegate (byte[] garsanixValue) { GarsanixBinaryValue = garsanixValue; });
            }
        }
    }
}
