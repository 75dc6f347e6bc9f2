/*
 * Preset policy for three Stamp models without FIR that applies base outputs, the excursion
 * limiter and the Vx limiter, and warns when any preset channel has an enabled FIR point.
 */
namespace Daltetia.Host.Infrastructure.Policies
{
    using Daltetia.Data;
    using Daltetia.Host.Infrastructure.IoC;
    using Daltetia.Host.Infrastructure.Providers;
    using Daltetia.Host.Infrastructure.Properties;
    using Daltetia.ModuleConfig;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;

    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.Stamp44M, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp48M)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StampWithoutFirPresetPolicy : BasePresetConfigPolicy
    {
        #region Constructors

        [ImportingConstructor]
        internal StampWithoutFirPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider,
          ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        { }

        #endregion Constructors

        #region Methods

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            var index = 0;
            // ElementAtOrDefault yields a null Source when the preset has fewer channels than the
            // target has outputs, rather than throwing.
            var outputPair = target.Outputs.Select(d => new PresetOutputModel
            {
                Destination = d,
                Source = preset.OutputChannels.ElementAtOrDefault(index++)
            }).ToList();

            // Unlike the other Stamp policies here, no excursion threshold check is made; the
            // warning depends only on FIR points, scanned over every preset channel.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any(b => b.IsEnabled)))
            {
                ErrorMessage.AppendLine(Resource.UnsupportedFirPresetWarning);
            }
            return ErrorMessage.ToString();
        }

        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            // Both limiter steps call the base implementations directly, after the base output
            // copy.
            base.ApplyOutputExcursionLimiter(config, target);

            base.ApplyOutputVxLimiter(config, target);
        }

        #endregion Methods
    }
}
