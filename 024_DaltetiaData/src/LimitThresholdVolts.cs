/*
 * Keeps one Double setting in step with a device through InboundBindingLog and OutboundBindingLog.
 * Incoming readings go through the callback the InboundBinding setter installs. Writes to Value
 * notify and are then parsed out.
 */
namespace Daltetia.Data;

using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

[Serializable]
[DataContract(Namespace = "Daltetia.Data")]
[DebuggerDisplay("{Value}  LimitThresholdVolts (Obj.Method.Layer):({ObjectNumber} . {MethodNumber} . {LayerNumber}), Index:{Index}")]
public sealed class LimitThresholdVolts : EntityBase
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
            // The comparison is exact, so 0.0 and -0.0 count as equal. A NaN reading never
            // matches, so repeated NaN readings notify each time.
            if (_value == convertedValue) return;
            _value         = convertedValue;
            GarsanixScalarValue = garsanixValue;
            NotifyPropertyChanged("Value");
         };
      }
   }

   /// <summary>
   /// This property is not a DataMember, so contract serialization never restores it. Until it is
   /// set, Value only stores and notifies.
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
         if (_value == value) return;
         _value = value;
         NotifyPropertyChanged("Value");
         _outboundBinding?.Parse(value, ObjectNumber, MethodNumber, MethodDataType, LayerNumber,
                                 garsanixValue => GarsanixScalarValue = garsanixValue);
      }
   }
}
