/*
 * Holds one Int32 setting fed from a device and written back to it. The InboundBinding setter
 * hooks up a callback that updates the value and its raw Int16. The Value setter stores, notifies
 * and sends through the outbound binding.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitHideThreshold (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitHideThreshold : EntityBase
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
            // An equal reading returns early, so GarsanixScalarValue stays as it was and no change
            // event is raised.
            if (_value == convertedValue) return;
            _value         = convertedValue;
            GarsanixScalarValue = garsanixValue;
            NotifyPropertyChanged("Value");
         };
      }
   }

   /// <summary>
   /// Null is accepted here, and Value then only stores and notifies. This property has no
   /// DataMember, so contract serialization does not restore this binding.
   /// </summary>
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
         // Writing 5 over 5 returns here with no event and no send. Writing 6 over 5 does both.
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
