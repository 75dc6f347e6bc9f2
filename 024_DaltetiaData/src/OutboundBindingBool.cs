using System;

namespace Daltetia.Data
{
   /// <summary>
   /// Sends a bool as payload 1 or 0.
   /// </summary>
   public sealed class OutboundBindingBool : OutboundBindingBase, IOutboundScalarBinding
   {
      /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
      /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
      private event EventHandler<GarsanixScalarMessageEventArgs> _submitMessage;

      /// <summary>Event that is provoked when the parameter is to be 'submitted' or in other words sent to the controller.</summary>
      /// WARNING! THIS EVENT MUST BE EXPLICITLY IMPLEMENTED BECAUSE OF THE LOCKING/CONCURRENCY THAT IS REQUIRED!
      event EventHandler<GarsanixScalarMessageEventArgs> IOutboundScalarBinding.SubmitMessage
      {
         add
         {
            // The event is changed only under PadLock, so concurrent subscribers cannot overwrite
            // each other.
            lock (PadLock)
            {
               _submitMessage += value;
            }
         }
         remove
         {
            // Removal takes the same lock as add, so the two cannot interleave.
            lock (PadLock)
            {
               _submitMessage -= value;
            }
         }
      }

      /// <param name="value">       The value. </param>
      /// <param name="objNo">       The obj no. </param>
      /// <param name="methodNo">    The method no. </param>
      /// <param name="methodDataType">The value type. </param>
      /// <param name="garsanixValue">  The garsanix value. </param>
      public void Parse(bool value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<short> garsanixValue)
      {
         // ReSharper disable once UseObjectOrCollectionInitializer
         var eventArgs = new GarsanixScalarMessageEventArgs
         {
            ObjectNumber = objNo,
            MethodNumber = methodNo,
            TypeId = methodDataType,
            LayerNumber = layerNo,
            Payload = (short)(value ? 1 : 0)
         };

         // garsanixValue receives the same 1 or 0 before the event is raised.
         garsanixValue(eventArgs.Payload);
         _submitMessage?.Invoke(this, eventArgs);
      }
   }
}
