/*
 * Declares per-device queries returning other arrival adapter addresses and whether the entry's
 * adapter is chosen.
 */
namespace Daltetia.IO.Providers
{
    using System.Collections.Generic;
    using System.Net;

    interface IArrivalSiblings
    {
        IReadOnlyList<IPAddress> OtherArrivalAdapters(DiscoveredAlmevioDevice entry);

        bool IsChosenAdapter(DiscoveredAlmevioDevice entry);
    }
}
