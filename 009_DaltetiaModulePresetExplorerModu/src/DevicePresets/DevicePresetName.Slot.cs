namespace Daltetia.ModulePreset.Explorer.Module.DevicePresets
{
    using System.Linq;

    public sealed partial class DevicePresetName
    {
        /// <summary>
        /// Writes a built preset into this slot. A locked slot is left as it is and reports false.
        /// Component name values are written in order onto the slot's component name indices, as
        /// far as both lists go.
        /// </summary>
        internal bool TrySetData(byte[] data, string name, int[] componentNameValues)
        {
            if (this.LockedFlag)
                return false;

            this.SetPresetData(data);
            this.PresetName = name;
            foreach (var pair in this.PresetComponentNameIndices.Zip(componentNameValues, (index, value) => new { index, value }))
            {
                pair.index.Value = pair.value;
            }

            return true;
        }
    }
}
