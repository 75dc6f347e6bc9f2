/*
 * Mirrors one Double device setting through InboundBindingDecibels and OutboundBindingDecibels.
 * Readings are stored by the callback the InboundBinding setter installs. Local writes through
 * Value notify and then go out via Parse with the object, method, data-type and layer numbers.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThreshold1 (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThreshold1 : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingDecibels _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingDecibels _outboundBinding;
   /// <summary>
   /// Both paths update this field. It is left out of the contract, which carries the value through
   /// Value.
   /// </summary>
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
            // A reading equal to the current value leaves everything untouched, including
            // GarsanixScalarValue.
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
         // Writing -6.0 over -6.0 returns here. Writing -6.5 stores it, notifies and sends it, and
         // the raw result comes back through the callback.
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
