/*
 * Receives scalar message event args through its Parse method.
 */
namespace Daltetia.Data
{
   public interface IInboundScalarBinding
   {
      void Parse(GarsanixScalarMessageEventArgs eventArgs);
   }
}
