/*
 * Contract that turns a drive module into a library preset; position defaults to 0 and presetName
 * to null.
 */
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure
{ 
    public interface IDriveModuleToLibraryPresetConverterFactory {
        IDriveModuleLibraryPreset Parse(DriveModule driveModule, int position = 0, string presetName = null);
    }

}
