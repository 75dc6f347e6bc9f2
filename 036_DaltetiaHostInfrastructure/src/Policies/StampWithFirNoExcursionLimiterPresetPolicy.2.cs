/*
 * Preset policy for the Stamp88CII model that applies base outputs, FIR and the Vx limiter from a
 * library preset, and warns when a channel's excursion limiter threshold is under 209. Outputs and
 * preset channels are paired by position, so the preset needs at least as many channels as the
 * target has outputs.
 */
namespace Daltetia.Host.Infrastructure.Policies
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using Daltetia.Host.Infrastructure.IoC;
    using Daltetia.ModuleConfig;
    using Daltetia.Host.Infrastructure.Properties;
    using Daltetia.Host.Infrastructure.Providers;

    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.Stamp88CII)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StampWithFirNoExcursionLimiterPresetPolicy : BasePresetConfigPolicy
    {
        #region Constructors

        [ImportingConstructor]
        internal StampWithFirNoExcursionLimiterPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider,
          ExportFactory<Data.IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        { }

        #endregion Constructors

        #region Methods

        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputsFir(config, target);
            // No override exists in this class, so this resolves to the inherited Vx limiter
            // mapping; the excursion limiter step is not applied here.
            ApplyOutputVxLimiter(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            var index = 0;
            var outputPair = target.Outputs.Select(d => new PresetOutputModel
            {
                Destination = d,
                Source = preset.OutputChannels[index++]
            }).ToList();

            // A null XMaxLimiter compares as false, so channels without one never trigger the
            // warning.
            if (outputPair.Any(m => m.Source.XOver.XMaxLimiter?.Threshold < 209))
            {
                ErrorMessage.AppendLine(Resource.ExcursionWarningPresetWarning);
            }
            return ErrorMessage.ToString();
        }

        #endregion Methods
    }
}
