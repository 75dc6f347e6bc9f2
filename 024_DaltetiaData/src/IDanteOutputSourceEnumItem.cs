/*
 * One selectable output source, carrying its integer value and string key.
 */
namespace Daltetia.Data
{
   public interface IDanteOutputSourceEnumItem
   {
      int Value { get; }
      string Key { get; }
   }
}
