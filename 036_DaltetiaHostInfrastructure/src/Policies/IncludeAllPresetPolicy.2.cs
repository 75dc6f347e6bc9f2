/*
 * Preset policy, exported as a non-shared part for six Stamp models, that applies the base output
 * settings plus FIR, excursion limiter and Vx limiter data from a library preset onto a drive
 * module, and never reports validation warnings.
 */
namespace Daltetia.Host.Infrastructure.Policies
{
    using Daltetia.Host.Infrastructure.IoC;
    using Daltetia.Host.Infrastructure.Providers;
    using Daltetia.ModuleConfig;
    using System.ComponentModel.Composition;

    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.Stamp44MF, SupportedModelTypes.MAStamp44MF_IK42, SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp48MII, SupportedModelTypes.MAStamp48MII)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IncludeAllPresetPolicy : BasePresetConfigPolicy
    {
        #region Constructors

        [ImportingConstructor]
        internal IncludeAllPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider,
            ExportFactory<Data.IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        { }

        #endregion Constructors

        #region Methods

        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            // Base output settings go first, then FIR, excursion limiter and Vx limiter, each
            // through the base implementation.
            base.ApplyOutputs(config, target, isForDeviceMemory);

            base.ApplyOutputsFir(config, target);

            base.ApplyOutputExcursionLimiter(config, target);

            base.ApplyOutputVxLimiter(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // An empty string is returned for every preset and target, so no check is made here.
            return "";
        }

        #endregion Methods
    }
}
