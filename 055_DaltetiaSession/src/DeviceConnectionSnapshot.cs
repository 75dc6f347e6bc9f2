/*
 * Holds a connection mode and three lists of device numbers, each copied when the snapshot is
 * built, so later changes to the caller's arrays do not show through.
 */
namespace Daltetia.Session
{
    /// <summary>
    /// Immutable read model for connection status UI generation.
    /// </summary>
    public class DeviceConnectionSnapshot
    {
        public DefaultConnectionMode ConnectionMode { get; }

        public uint[] GreenList { get; }
        public uint[] AmberList { get; }
        public uint[] RedList { get; }

        public DeviceConnectionSnapshot(
            DefaultConnectionMode connectionMode,
            uint[] greenList,
            uint[] amberList,
            uint[] redList)
        {
            ConnectionMode = connectionMode;
            // Clone throws on a null list, so all three lists must be given; an empty array simply
            // gives an empty list.
            GreenList = (uint[])greenList.Clone();
            AmberList = (uint[])amberList.Clone();
            RedList = (uint[])redList.Clone();
        }
    }
}

