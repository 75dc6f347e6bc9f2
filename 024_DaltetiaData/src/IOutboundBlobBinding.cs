/*
 * Raises SubmitMessage carrying binary message event args for subscribers to handle.
 */
using System;

namespace Daltetia.Data
{
   public interface IOutboundBlobBinding
   {
      event System.EventHandler<GarsanixBinaryMessageEventArgs> SubmitMessage;
   }
}
