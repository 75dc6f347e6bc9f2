/*
 * Raises SubmitMessage carrying scalar message event args for subscribers to handle.
 */
namespace Daltetia.Data
{
   public interface IOutboundScalarBinding
   {
      event System.EventHandler<GarsanixScalarMessageEventArgs> SubmitMessage;
   }
}
