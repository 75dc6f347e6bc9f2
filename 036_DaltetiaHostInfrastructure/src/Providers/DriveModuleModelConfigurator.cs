/*
 * Applies and validates drive module presets by delegating to a preset policy. The policy is
 * chosen among the imported policy factories by the model types listed in their metadata. It is
 * created on the first Apply or Validate call and kept for the instance's lifetime. Later calls
 * that pass a different model therefore still use the policy chosen for the first model.
 */
#nullable enable

using System;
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
        private readonly IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>>
            _presetPolicies;

        private IDriveModulePresetPolicy? _presetPolicy;

        [ImportingConstructor]
        public DriveModuleModelConfigurator(
            [ImportMany] IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>>
                presetPolicies)
        {
            _presetPolicies = presetPolicies;
        }

        public void Apply(IDriveModuleLibraryPreset preset, DriveModule target, SupportedModelTypes model,
                          bool isForDeviceMemory)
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
        /// First throws InvalidOperationException when no policy lists the model. When several
        /// policies match, the first one in the sequence wins.
        /// </summary>
        private void GetPreset(SupportedModelTypes model)
        {
            if (_presetPolicy == null)
                _presetPolicy = _presetPolicies.First(i => i.Metadata.SupportedModels.Contains(model)).CreateExport()
                    .Value;
        }
    }
}
