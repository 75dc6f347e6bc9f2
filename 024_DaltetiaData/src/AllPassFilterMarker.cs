/*
 * Recognises a marker item by its fixed GARSANIX value, alone or as the first item of a sequence;
 * null or empty input gives false.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
  public static class AllPassFilterMarker
  {
    public const short GarsanixValue = -3040;
    public const double Value = -15.2;
    public static bool Is(IQuantisedItem item) => (item != null && item.GarsanixValue == GarsanixValue);
    public static bool LeadsSequence(IReadOnlyList<IQuantisedItem> sequence) => (sequence != null && sequence.Count > 0 && Is(sequence[0]));
  }
}
