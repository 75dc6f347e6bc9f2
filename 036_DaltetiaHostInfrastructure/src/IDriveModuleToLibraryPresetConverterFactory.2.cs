/*
 * Contract turning a drive module into a library preset; the position defaults to zero and the
 * name to null.
 */
namespace Daltetia.Host.Infrastructure;

using Daltetia.ModuleConfig;

public interface IDriveModuleToLibraryPresetConverterFactory
{
    IDriveModuleLibraryPreset Parse(DriveModule driveModule, int position = 0, string presetName = null);
}
