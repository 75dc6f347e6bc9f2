/*
 * Optionally removes virtual devices from a sequence. When hiding is on, items for which the
 * predicate is true are filtered lazily; otherwise the input comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Cataloguing.ViewModel
{
   
    internal static class LiveDeviceVisibilityFilter
    {
        public static IEnumerable<T> Visible<T>(IEnumerable<T> liveDevices, bool hideVirtualDevices, Func<T, bool> isVirtual)
        {
            if (liveDevices == null) throw new ArgumentNullException(nameof(liveDevices));
            if (isVirtual == null) throw new ArgumentNullException(nameof(isVirtual));

            return hideVirtualDevices ? liveDevices.Where(c => !isVirtual(c)) : liveDevices;
        }
    }
}
