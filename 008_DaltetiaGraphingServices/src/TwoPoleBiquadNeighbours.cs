/*
 * Two item lists from FindNeigbours: the nearest items below and above.
 */
namespace Daltetia.Graphing.Services
{
    using System.Collections.Generic;

    public struct TwoPoleBiquadNeighbours
    {
        public List<TwoPoleBiquadItem> PrecedingItems;
        public List<TwoPoleBiquadItem> ConsecutiveItems;
    }
}
