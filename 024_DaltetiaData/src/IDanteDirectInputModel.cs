/*
 * Exposes a text description alongside an untyped device object reference.
 */
namespace Daltetia.Data
{
   public interface IDanteDirectInputModel
   {
      string Description { get; }

      object Device { get; }
   }
}
