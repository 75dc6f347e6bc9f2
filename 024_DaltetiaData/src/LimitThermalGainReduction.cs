/*
 * Holds one Double setting read from and written to a device through InboundBindingDecibels and
 * OutboundBindingDecibels. Readings arrive through the callback the InboundBinding setter
 * installs. Value can be assigned only within this assembly, and such writes notify and then go
 * out through Parse.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThermalGainReduction (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThermalGainReduction : EntityBase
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
            if (_value == convertedValue) return;
            _value         = convertedValue;
            GarsanixScalarValue = garsanixValue;
            NotifyPropertyChanged("Value");
         };
      }
   }

   /// <summary>
   /// This property has no DataMember, so contract serialization leaves the outbound binding unset
   /// until code assigns it.
   /// </summary>
   public override OutboundBindingBase OutboundBinding
   {
      get => _outboundBinding;
      set => _outboundBinding = (OutboundBindingDecibels)value;
   }

   [DataMember]
   public Double Value
   {
      get => _value;
      // The inbound callback writes _value directly, so readings still update this entity and
      // raise the event even though outside code cannot assign Value.
      internal set
      {
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
