/*
 * Contract that initialises a lookup from quantised items and an integer key.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
    public interface IConfigureInboundBindQuantizedLookup
    {
        void Init(IReadOnlyList<IQuantisedItem> items, int quantizedKey);
    }
}
