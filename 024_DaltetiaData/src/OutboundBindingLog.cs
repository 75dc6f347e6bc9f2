using System;

namespace Daltetia.Data
{
   /// <summary>
   /// Encodes a log-scale value as 4000·log10(value), the inverse of the inbound 10^(payload/4000).
   /// </summary>
   public sealed class OutboundBindingLog : OutboundBindingBase, IOutboundScalarBinding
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
         var eventArgs = new GarsanixScalarMessageEventArgs
         {
            ObjectNumber = objNo,
            MethodNumber = methodNo,
            TypeId = methodDataType,
            LayerNumber = layerNo
         };

         // This avoids Log10 of zero or a negative value, which gives -Infinity or NaN. Such
         // inputs are sent as the short minimum.
         if (value < Consts.MinLogVal)
         {
            value = -32768;
         }
         else
         {
            // For example, 10 gives 4000 and 0.1 gives -4000.
            value = Math.Log10(value) * Consts.LogDbScalingVal20;
         }
         value = Math.Round(value);

         // Clamping keeps the short cast in range for very large inputs.
         if (value > short.MaxValue)
         {
            value = short.MaxValue;
         }
         else if (value < short.MinValue)
         {
            value = short.MinValue;
         }

         eventArgs.Payload = (short)value;
         // garsanixValue runs before subscribers are notified.
         garsanixValue(eventArgs.Payload);
         _submitMessage?.Invoke(this, eventArgs);
      }
   }
}
