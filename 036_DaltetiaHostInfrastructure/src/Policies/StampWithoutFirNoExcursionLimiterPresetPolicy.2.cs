/*
 * Preset policy for the Stamp88C model that applies base outputs and the Vx limiter, without FIR
 * or excursion limiter steps. Validate can add two warning lines: one for a threshold under 209 on
 * any present excursion limiter, and one for any enabled FIR point.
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

    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.Stamp88C)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StampWithoutFirNoExcursionLimiterPresetPolicy : BasePresetConfigPolicy
    {
        #region Constructors

        [ImportingConstructor]
        internal StampWithoutFirNoExcursionLimiterPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider,
          ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        { }

        #endregion Constructors

        #region Methods

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            var index = 0;
            var outputPair = target.Outputs.Select(d => new PresetOutputModel
            {
                Destination = d,
                Source = preset.OutputChannels[index++]
            }).ToList();

            // For example, thresholds 250 and 200 on two channels give one warning line, not two,
            // because Any stops at the first match.
            if (outputPair.Any(m => m.Source.XOver.XMaxLimiter?.Threshold < 209))
            {
                ErrorMessage.AppendLine(Resource.ExcursionWarningPresetWarning);
            }

            // This check scans every preset channel, including any beyond the target's output
            // count, so an enabled FIR point anywhere adds the warning.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any(b => b.IsEnabled)))
            {
                ErrorMessage.AppendLine(Resource.UnsupportedFirPresetWarning);
            }
            return ErrorMessage.ToString();
        }

        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            // FIR points in the preset are not copied onto the module by this policy.
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputVxLimiter(config, target);
        }

        #endregion Methods
    }
}
