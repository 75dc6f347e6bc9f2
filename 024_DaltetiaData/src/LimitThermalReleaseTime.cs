/*
 * Mirrors one Double device setting. The InboundBinding setter installs a callback for readings.
 * The Value setter notifies and then sends changes through the outbound binding's Parse, which
 * reports the raw Int16 back through its callback.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThermalReleaseTime (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThermalReleaseTime : EntityBase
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
         _inboundBinding = (InboundBindingLog)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Double convertedValue) =>
         {
            if (_value == convertedValue) return;
            // The value and the raw GarsanixScalarValue are written before notifying, so handlers see
            // both updated.
            _value         = convertedValue;
            GarsanixScalarValue = garsanixValue;
            NotifyPropertyChanged("Value");
         };
      }
   }

   /// <summary>
   /// A binding of another type throws InvalidCastException. Null is accepted and leaves Value
   /// storing and notifying without sending.
   /// </summary>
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
         // _value is updated before the event fires, so a handler that assigns the same value back
         // stops at this check instead of sending it twice.
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
