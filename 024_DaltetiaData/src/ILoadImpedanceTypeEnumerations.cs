/*
 * Declares load impedance choices as value-key items, grouped in sets tagged with an integer
 * IsBridged field.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
   public interface ILoadImpedanceTypeEnumItem
   {
      int Value { get; }
      string Key { get; }
   }

   public interface ILoadImpedanceTypeEnumerations
   {
      int IsBridged { get; }
      IEnumerable<ILoadImpedanceTypeEnumItem> SourceEnums { get; }
   }
}
