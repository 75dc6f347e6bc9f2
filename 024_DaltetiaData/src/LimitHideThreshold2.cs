/*
 * Tracks one Int32 device setting. Inbound readings reach it through the callback installed by the
 * InboundBinding setter. Local changes come through Value, which forwards them to the outbound
 * binding.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitHideThreshold2 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitHideThreshold2 : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingScalarConvNone _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingScalarConvNone _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Int32 _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingScalarConvNone)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Int32 convertedValue) =>
         {
            // Only a changed converted value is kept. If two raw readings convert to the same
            // Int32, GarsanixScalarValue still holds the first raw value.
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
      set => _outboundBinding = (OutboundBindingScalarConvNone)value;
   }

   [DataMember]
   public Int32 Value
   {
      get => _value;
      set
      {
         if (_value == value) return;
         _value = value;
         // Handlers run before the send, so during the event they see the new Value beside the
         // previous GarsanixScalarValue.
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
