/*
 * Keeps one device setting in step in both directions. The callback installed by the
 * InboundBinding setter records readings and notifies. The Value setter notifies and then passes
 * the new value to the outbound binding, which may report the raw value back.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

/// <summary>
/// Holds a Double converted by the kHz bindings. The raw Int16 from the device is kept in
/// GarsanixScalarValue alongside it.
/// </summary>
[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitSplitFrequency (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitSplitFrequency : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingkHz _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingkHz _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Double _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingkHz)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Double convertedValue) =>
         {
            // The comparison is exact. 1.5 over 1.5 returns early, and 0.0 and -0.0 count as
            // equal. A NaN reading never equals a stored NaN, so each one notifies again.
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
      // Only this exact binding type passes the cast. Null is allowed and makes Value skip the
      // send.
      set => _outboundBinding = (OutboundBindingkHz)value;
   }

   [DataMember]
   public Double Value
   {
      get => _value;
      set
      {
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
