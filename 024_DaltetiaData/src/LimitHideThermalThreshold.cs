/*
 * Mirrors one Int32 device setting in both directions. Readings come in through the callback set
 * up by the InboundBinding setter. Local writes go through Value, which notifies first and then
 * asks the outbound binding to encode the value together with the object, method, data-type and
 * layer numbers. An unchanged value is ignored on either path.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitHideThermalThreshold (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitHideThermalThreshold : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingScalarConvNone _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingScalarConvNone _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Int32 _value;

   /// <summary>
   /// The setter accepts only a binding of exactly this scalar type. Another type throws
   /// InvalidCastException, and null passes the cast but fails on the next line when the callback
   /// is assigned.
   /// </summary>
   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingScalarConvNone)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Int32 convertedValue) =>
         {
            if (_value == convertedValue) return;
            // The value and its raw GarsanixScalarValue are both stored before watchers are notified,
            // so a handler reads a matching pair.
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
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
