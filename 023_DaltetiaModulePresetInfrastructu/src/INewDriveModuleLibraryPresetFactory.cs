/*
 * Builds new drive module library presets either from a dspName, an output channel count and
 * optional authorisation info, or from an existing drive module.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface INewDriveModuleLibraryPresetFactory
    {
        NewDriveModuleLibraryPreset Create(string dspName, int outputChannelCount, AuthorisationInfo authInfo = null);
        NewDriveModuleLibraryPreset Create(DriveModule driveModule);
    }
}
