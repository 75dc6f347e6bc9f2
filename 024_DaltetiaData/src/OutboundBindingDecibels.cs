using System;

namespace Daltetia.Data
{
   /// <summary>
   /// Encodes decibels as value·200 in a short, matching the inbound payload/200.
   /// </summary>
   public sealed class OutboundBindingDecibels : OutboundBindingBase, IOutboundScalarBinding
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

         // For example, -6 dB gives -1200. Halves round to even.
         var interim = Math.Round(value * Consts.LogDbScalingVal);
         // Clamping keeps the cast in range. Values beyond ±163.84 dB or so saturate at the short
         // limits.
         if (interim > short.MaxValue)
         {
            interim = short.MaxValue;
         }
         else if (interim < short.MinValue)
         {
            interim = short.MinValue;
         }

         eventArgs.Payload = (short)interim;
         // garsanixValue runs before subscribers are notified.
         garsanixValue(eventArgs.Payload);
         _submitMessage?.Invoke(this, eventArgs);
      }
   }
}
