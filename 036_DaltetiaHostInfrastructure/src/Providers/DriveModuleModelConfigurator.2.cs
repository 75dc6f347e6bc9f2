/*
 * Applies or validates a drive-module library preset through a preset policy chosen by model type
 * from the imported factories. The policy is created on the first Apply or Validate call and kept
 * for the life of the instance. Later calls with a different model therefore still use that first
 * policy.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Policies;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(DriveModuleModelConfigurator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class DriveModuleModelConfigurator
    {
        private readonly IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> _presetPolicies;
        private IDriveModulePresetPolicy _presetPolicy;

        [ImportingConstructor]
        public DriveModuleModelConfigurator([ImportMany]
        IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> presetPolicies)
        {
            _presetPolicies = presetPolicies;
        }

        public void Apply(IDriveModuleLibraryPreset preset, DriveModule target, SupportedModelTypes model, bool isForDeviceMemory)
        {
            GetPreset(model);

            _presetPolicy.Apply(preset, target, isForDeviceMemory);
        }

        public string Validate(IDriveModuleLibraryPreset preset, DriveModule target, SupportedModelTypes model)
        {
            GetPreset(model);

            return _presetPolicy.Validate(preset, target);
        }

        /// <summary>
        /// First throws InvalidOperationException when no factory's metadata lists the model; when
        /// several match, only the first is used.
        /// </summary>
        private void GetPreset(SupportedModelTypes model)
        {
            if (_presetPolicy == null)
            {
                _presetPolicy = _presetPolicies.First(i => i.Metadata.SupportedModels.Contains(model)).CreateExport().Value;
            }
        }
    }
}
