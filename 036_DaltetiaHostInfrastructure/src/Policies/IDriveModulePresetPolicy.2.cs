/*
 * Contracts for policies that check a library preset against a drive module and apply it, plus
 * metadata listing the models a policy supports.
 */
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.ModuleConfig;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure.Policies
{
    public interface IPresetPolicyFeatureMetadata
    {
        SupportedModelTypes[] SupportedModels { get; }
    }

    public interface IDriveModulePresetPolicy
    {
        string Validate(IDriveModuleLibraryPreset preset, DriveModule target);
        void Apply(IDriveModuleLibraryPreset preset, DriveModule target, bool isForDeviceMemory);
    }
}
