/*
 * Receives binary message event args through its Parse method.
 */
namespace Daltetia.Data
{
   public interface IInboundBlobBinding
   {
      void Parse(GarsanixBinaryMessageEventArgs eventArgs);
   }
}
