/*
 * Holds one Double device setting with a raw Int16 beside it. The InboundBinding setter installs a
 * callback for readings. The Value setter forwards local changes to the outbound binding.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThreshold2 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThreshold2 : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingDecibels _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingDecibels _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Double _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingDecibels)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Double convertedValue) =>
         {
            // Readings update _value directly rather than through Value, so they never reach Parse
            // and are not sent back to the device.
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
      set => _outboundBinding = (OutboundBindingDecibels)value;
   }

   [DataMember]
   public Double Value
   {
      get => _value;
      set
      {
         if (_value == value) return;
         _value = value;
         // Handlers see the new Value before Parse runs and before any new raw value is stored.
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
