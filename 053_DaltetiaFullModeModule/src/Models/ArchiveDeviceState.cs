using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.FullMode.Module.Models
{
    /// <summary>
    /// Snapshot of a device's state for archive mode.
    /// </summary>
    public class ArchiveDeviceState
    {
        /// <summary>
        /// Name of the device.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// OEM model name of the device.
        /// </summary>
        public string OemModelName { get; set; }

        /// <summary>
        /// All entities read from the device.
        /// </summary>
        public Collection<EntityBase> AllEntities { get; set; }
    }
}
