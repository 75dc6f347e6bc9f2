/*
 * Exchanges one on/off setting with a device. Inbound readings arrive through the callback the
 * InboundBinding setter installs. Writes to Value notify and then go out through
 * OutboundBindingBool, which can report the raw value back.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

/// <summary>
/// Holds an on/off state, with the raw Int16 behind it kept in GarsanixScalarValue.
/// </summary>
[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitTwinMode (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitTwinMode : EntityBase
{
   [NonSerialized][IgnoreDataMember] private InboundBindingBool _inboundBinding;
   [NonSerialized][IgnoreDataMember] private OutboundBindingBool _outboundBinding;
   [NonSerialized][IgnoreDataMember] private Boolean _value;

   [DataMember]
   public override InboundBindingBase InboundBinding
   {
      get => _inboundBinding;
      set
      {
         _inboundBinding = (InboundBindingBool)value;
         _inboundBinding.ReceiveConvertedValue = (Int16 garsanixValue, Boolean convertedValue) =>
         {
            // Only a flip between true and false passes. A new raw Int16 that converts to the same
            // state leaves GarsanixScalarValue holding the earlier raw value.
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
      set => _outboundBinding = (OutboundBindingBool)value;
   }

   [DataMember]
   public Boolean Value
   {
      get => _value;
      set
      {
         // Setting true while already true returns here, so nothing is sent and no event fires.
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
