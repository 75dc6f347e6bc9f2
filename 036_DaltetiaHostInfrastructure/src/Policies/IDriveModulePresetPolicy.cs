/*
 * Preset policy contract: Validate returns a string for a preset and a target module, and Apply
 * takes a preset, a target module and a device-memory flag.
 */
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Policies;

public interface IDriveModulePresetPolicy {
    void Apply(IDriveModuleLibraryPreset preset, DriveModule target, bool isForDeviceMemory);
    string Validate(IDriveModuleLibraryPreset preset, DriveModule target); 
}
