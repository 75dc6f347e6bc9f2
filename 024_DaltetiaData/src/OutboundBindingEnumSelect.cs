using System;

namespace Daltetia.Data
{
   /// <summary>
   /// Sends an enum index as a short.
   /// </summary>
   public sealed class OutboundBindingEnumSelect : OutboundBindingBase, IOutboundScalarBinding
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
      public void Parse(int value, uint objNo, uint methodNo, uint methodDataType, ushort layerNo, Action<short> garsanixValue)
      {
         // ReSharper disable once UseObjectOrCollectionInitializer
         var eventArgs = new GarsanixScalarMessageEventArgs
         {
            ObjectNumber = objNo,
            MethodNumber = methodNo,
            TypeId = methodDataType,
            Payload = (short)value, 
            LayerNumber = layerNo
         };
         // garsanixValue sees the payload before subscribers are notified.
         garsanixValue(eventArgs.Payload);
         _submitMessage?.Invoke(this, eventArgs);
      }
   }
}
