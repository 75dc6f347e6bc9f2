/*
 * Holds one Int32 value exchanged with a device. A callback hooked onto the inbound binding stores
 * readings with their raw Int16 and notifies. The Value setter stores, notifies and hands the
 * value to the outbound binding, whose callback updates the raw value.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitHideThresholdVolts (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitHideThresholdVolts : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingScalarConvNone _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingScalarConvNone _outboundBinding;
   /// <summary>
   /// Shared by the inbound callback and the Value setter, each of which compares against it before
   /// writing.
   /// </summary>
   [NonSerialized][IgnoreDataMember] private Int32 _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingScalarConvNone)value;
         // The lambda works on this object's own fields, so after this assignment every reading
         // from the binding updates this entity. Setting a new binding attaches the same logic to
         // it.
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Int32 convertedValue) =>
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
         // GarsanixScalarValue changes only if Parse invokes the callback. A missing binding leaves
         // it unchanged.
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
