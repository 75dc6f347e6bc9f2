/*
 * Exchanges one String with a device and stores its raw bytes beside it. Readings come through the
 * callback the InboundBinding setter installs. Value can be assigned only within this assembly; it
 * notifies and then sends through the outbound binding. Both paths skip a string equal to the
 * current one.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

/// <summary>
/// Holds a String whose raw bytes are kept in GarsanixBinaryValue rather than GarsanixScalarValue.
/// </summary>
[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LindexMacAddress (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LindexMacAddress : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingBinaryString _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingBinaryString _outboundBinding;
   /// <summary>
   /// Shared by the inbound callback and the Value setter. It is kept out of the contract, which
   /// carries the value through Value.
   /// </summary>
   [NonSerialized][IgnoreDataMember] private String _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingBinaryString)value;
         _inboundBinding.ReceiveConvertedValue = (Byte[] garsanixValue, String convertedValue) =>
         {
            // Returns early when both are null or both hold the same characters in order. Null
            // against a non-null string, or the reverse, counts as a change and is stored with its
            // bytes.
            if (_value == convertedValue || (_value != null && convertedValue != null && _value.SequenceEqual(convertedValue))) return;
            _value           = convertedValue;
            GarsanixBinaryValue = garsanixValue;
            NotifyPropertyChanged("Value");
         };
      }
   }

   public override OutboundBindingBase OutboundBinding
   {
      get => _outboundBinding;
      set => _outboundBinding = (OutboundBindingBinaryString)value;
   }

   [DataMember]
   public String Value
   {
      get => _value;
      internal set
      {
         if (_value == value || (_value != null && value != null && _value.SequenceEqual(value))) return;
         _value = value;
         NotifyPropertyChanged("Value");
         // GarsanixBinaryValue is replaced only if Parse calls back.
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber, garsanixValue => GarsanixBinaryValue = garsanixValue);
      }
   }
}
