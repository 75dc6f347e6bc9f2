/*
 * Exchanges one Double setting with a device through an InboundBindingLog and an
 * OutboundBindingLog. Readings arrive through the callback the InboundBinding setter installs.
 * Writes to Value notify and then go out through Parse.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThermalAttackTime (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThermalAttackTime : EntityBase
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
         // Another binding type throws InvalidCastException here. Null passes the cast and then
         // fails when the callback is assigned.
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
         // A NaN write never equals the stored value, so assigning NaN again still notifies and
         // calls Parse each time. Equal finite values return here.
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
