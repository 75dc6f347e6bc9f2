/*
 * Applies or validates a drive module preset against a target module by handing both calls to a
 * policy chosen by model type. Each call first resolves the policy. The policy is created once
 * from the imported factories and then reused for every later call on the same instance.
 */
namespace Daltetia.ModulePreset.Explorer.Module.Providers
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.Infrastructure.IoC;
    using Daltetia.ModuleConfig;
    using Daltetia.ModulePreset.Explorer.Module.Policies;

    [Export(typeof(DriveModuleModelConfigurator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleModelConfigurator
    {
        [ImportMany]
        private IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> _presetPolicies;

        private IDriveModulePresetPolicy _presetPolicy = null;

        public void Apply(IDriveModuleLibraryPreset preset, DriveModule target, SupportedModelTypes model)
        {
            this.GetPreset(model);

            this._presetPolicy.Apply(preset, target);
        }

        public string Validate(IDriveModuleLibraryPreset preset, DriveModule target, SupportedModelTypes model)
        {
            this.GetPreset(model);

            return this._presetPolicy.Validate(preset, target);
        }

        private void GetPreset(SupportedModelTypes model)
        {
            if (this._presetPolicy == null)
            {
                // Takes the first factory whose metadata lists the model, and First throws if none
                // matches. Once the policy is set, the model passed to later calls is ignored.
                this._presetPolicy = this._presetPolicies.First(i => i.Metadata.SupportedModels.Contains(model)).CreateExport().Value;
            }
        }
    }
}
