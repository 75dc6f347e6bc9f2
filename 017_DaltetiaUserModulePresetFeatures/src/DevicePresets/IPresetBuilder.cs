using Daltetia.IO;
using Daltetia.ModuleConfig;
using System;
using System.Linq;

namespace Daltetia.UserModulePreset.Features.Module.DevicePresets
{
    /// <summary>
    /// Interface for Building Presets from Device Info or Device Build layout
    /// </summary>
    public interface IPresetBuilder
    {
        /// <summary>
        /// Returns the preset as raw bytes; isForDeviceMemory selects the device memory layout, and
        /// presetLoader supplies the library preset to build from.
        /// </summary>
        byte[] Build(IDeviceInfo deviceInfo, Func<IDriveModuleLibraryPreset>presetLoader, bool isForDeviceMemory);
    }
}
