using System;

namespace Daltetia.Data
{
   /// <summary>
   /// Encodes a frequency as 4000·log10(value/1000), the inverse of the inbound kHz formula.
   /// </summary>
   public sealed class OutboundBindingkHz : OutboundBindingBase, IOutboundScalarBinding
   {
      /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
      /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
      private event EventHandler<GarsanixScalarMessageEventArgs> _submitMessage;

      /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
      /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
      event EventHandler<GarsanixScalarMessageEventArgs> IOutboundScalarBinding.SubmitMessage
      {
         // Subscriptions change under PadLock, so concurrent add and remove calls cannot lose a
         // handler.
         add { lock (PadLock) { _submitMessage += value; } }
         remove { lock (PadLock) { _submitMessage -= value; } }
      }

      /// <param name="value">       The value. </param>
      /// <param name="objNo">       The objNo. </param>
      /// <param name="methodNo">    The methodNo. </param>
      /// <param name="methodDataType">The valueType. </param>
      /// <param name="garsanixValue">  The garsanix value. </param>
      public void Parse(double value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<short> garsanixValue)
      {
         // Zero and negative values would make Log10 return -Infinity or NaN. Such values, and
         // anything below the threshold, are sent as the short minimum instead.
         if (value < Consts.MinLogVal)
         {
            value = short.MinValue;
         }
         else
         {
            // For example, 1000 gives log10(1)=0, so payload 0, and 10000 gives 4000.
            value = value / 1000;
            value = Consts.LogDbScalingVal20 * Math.Log10(value);
         }
         value = Math.Round(value);

         // Clamping keeps the short cast from wrapping for very large inputs.
         if (value > short.MaxValue)
         {
            value = short.MaxValue;
         }
         else if (value < short.MinValue)
         {
            value = short.MinValue;
         }

         var eventArgs = new GarsanixScalarMessageEventArgs
         {
            ObjectNumber = objNo,
            MethodNumber = methodNo,
            TypeId = methodDataType,
            Payload = (short)value, 
            LayerNumber = layerNo
         };

         // garsanixValue runs before subscribers are notified.
         garsanixValue(eventArgs.Payload);
         _submitMessage?.Invoke(this, eventArgs);
      }
   }
}
