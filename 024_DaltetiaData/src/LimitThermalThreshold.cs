/*
 * Keeps one Double setting in step with a device. Readings come in through the callback wired by
 * the InboundBinding setter and are stored with their raw Int16. Assignments to Value notify and
 * then go out through the outbound binding.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThermalThreshold (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThermalThreshold : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingLog _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingLog _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Double _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         // The setter needs a non-null InboundBindingLog. Null passes the cast but fails on the
         // next line, and any other type throws InvalidCastException.
         _inboundBinding = (InboundBindingLog)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Double convertedValue) =>
         {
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
      set => _outboundBinding = (OutboundBindingLog)value;
   }

   [DataMember]
   public Double Value
   {
      get => _value;
      set
      {
         if (_value == value) return;
         _value = value;
         // Listeners run before the send, so a handler that reads GarsanixScalarValue still sees
         // the raw value from before this write.
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
