/*
 * Selection count and selection times for one virtual device, newest first.
 */
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [System.Serializable]
    public sealed class SelectionHistory
    {
        public int Counter { get; set; }

        public List<System.DateTime> TimeStamps { get; set; }
    }
}
