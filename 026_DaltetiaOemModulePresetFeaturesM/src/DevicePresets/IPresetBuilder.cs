/*
 * Contract for turning device information and a preset loader delegate into bytes, with a flag for
 * device memory.
 */
using System;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.Security;

namespace Daltetia.OemModulePreset.Features.Module.DevicePresets
{
    public interface IPresetBuilder
    {
        byte[] Build(IDeviceInfo deviceInfo, Func<IDriveModuleLibraryPreset> presetLoader, bool isForDeviceMemory);
    }
}
