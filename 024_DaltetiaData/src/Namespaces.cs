/*
 * Holds a shared string constant naming the entities namespace.
 */
namespace Daltetia.Data
{
   internal static class Namespaces
   {
      public const string Entities = "Daltetia.Data";
   }
}
