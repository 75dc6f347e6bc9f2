/*
 * Holds one Boolean state from a device. Readings are stored with their raw Int16 through the
 * callback installed by the InboundBinding setter. Value can be assigned only within this
 * assembly, and such writes go out through the outbound binding.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LindexLinkUp (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LindexLinkUp : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingBool _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingBool _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Boolean _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         // Only an InboundBindingBool passes the cast. Null passes too, but then fails when the
         // callback is assigned.
         _inboundBinding = (InboundBindingBool)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Boolean convertedValue) =>
         {
            // Readings write _value directly instead of going through Value, so they notify but
            // never reach the outbound binding.
            if (_value == convertedValue) return;
            _value         = convertedValue;
            GarsanixScalarValue = garsanixValue;
            NotifyPropertyChanged("Value");
         };
      }
   }

   public override OutboundBindingBase OutboundBinding
   {
      get => _outboundBinding;
      set => _outboundBinding = (OutboundBindingBool)value;
   }

   [DataMember]
   public Boolean Value
   {
      get => _value;
      internal set
      {
         if (_value == value) return;
         // Notification comes before the send. GarsanixScalarValue changes only if Parse calls back.
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
