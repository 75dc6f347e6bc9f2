/*
 * Serializable drag-and-drop record for one device preset: its name, lock flag, preset data, slot
 * number, owning device and component name indices.
 */
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    [System.Diagnostics.DebuggerDisplay("Name: {Name,nq}  Slot: {Index}  Flags: {LockedFlag,nq}")]
    [System.Serializable]
    public class DeviceDragDropPreset
    {
        public string Name { get; set; }
        public bool LockedFlag { get; set; }
        public ProgData PresetData { get; set; }
        public int SlotNumber { get; set; }
        /// <summary>
        /// The device is typed as object, so readers must cast it themselves.
        /// </summary>
        public object Device { get; set; }
        public IEnumerable<PresetComponentNameIndex> PresetComponentNameIndices { get; set; }
    }
}
