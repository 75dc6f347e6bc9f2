/*
 * Keeps one Int32 setting in step with a device through an inbound and an outbound binding. The
 * InboundBinding setter installs a callback that stores each converted reading with its raw Int16
 * and raises a change event. Assigning Value raises the event and then passes the value to the
 * outbound binding. Both paths drop a value equal to the current one.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitHideThermalRelease (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitHideThermalRelease : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingScalarConvNone _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingScalarConvNone _outboundBinding;
   /// <summary>
   /// Both paths write this field. IgnoreDataMember keeps it out of the contract, which carries the
   /// value through the Value property instead.
   /// </summary>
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
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
