/*
 * Preset policy for the three NSC models that copies a library preset onto a drive module's
 * outputs and checks it for low excursion limiter thresholds. Each step pairs the target's outputs
 * with the preset's output channels by position, first output with first channel and so on, so the
 * preset needs at least as many channels as the target has outputs. ApplyOutputs runs the base
 * output copy, the base FIR step, this class's own Vx limiter mapping and then the amplifier gain
 * step. Validate rebuilds the inherited ErrorMessage builder on each call and returns its text.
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

    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.NSC24, SupportedModelTypes.NSC46, SupportedModelTypes.NSC48)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class NscPresetPolicy : BasePresetConfigPolicy
    {
        #region Constructors

        [ImportingConstructor]
        internal NscPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider,
          ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        { }

        #endregion Constructors

        #region Methods

        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            base.ApplyOutputsFir(config, target);
            // Calls this class's override, not the base limiter mapping.
            ApplyOutputVxLimiter(config, target);
            ApplyAmpGain(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            var index = 0;
            // The counter is captured by the lambda and advanced once per output; ToList runs the
            // projection once, so each output is paired with exactly one channel.
            var outputPair = target.Outputs.Select(d => new PresetOutputModel
            {
                Destination = d,
                Source = preset.OutputChannels[index++]
            }).ToList();

            // A missing XMaxLimiter makes the lifted comparison false, so only a present limiter
            // below 209 adds the warning; for example 200 warns and 209 does not.
            if (outputPair.Any(m => m.Source.XOver.XMaxLimiter?.Threshold < 209))
            {
                ErrorMessage.AppendLine(Resource.ExcursionWarningPresetWarning);
            }
            return ErrorMessage.ToString();
        }

        internal override void ApplyOutputVxLimiter(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var index = 0;
            var outputPair = target.Outputs.Select(d => new
            {
                Destination = d,
                Source = config.OutputChannels[index++]
            }).ToList();

            outputPair.ForEach(m =>
            {
                var limiterConfig = m.Source.XOver.VxLimiter;

                var destination = m.Destination.LimiterValues;
                // Single throws unless the limiter value list holds exactly one entry of each
                // parameter type, so a module missing a limiter parameter fails the whole apply.
                destination.OfType<LimitHeadroom1>().Single().Value = limiterConfig.Overshoot;
                destination.OfType<LimitHideHeadroom1>().Single().Value = limiterConfig.IsOvershootHidden;
                destination.OfType<LimitHeadroom2>().Single().Value = limiterConfig.OvershootHi;
                destination.OfType<LimitHideHeadroom2>().Single().Value = limiterConfig.IsOvershootHiHidden;
                destination.OfType<LimitSplitFrequency>().Single().Value = limiterConfig.VxFrequency;
                destination.OfType<LimitHideSplitFrequency>().Single().Value = limiterConfig.IsVxFrequencyHidden;
                destination.OfType<LimitThreshold1>().Single().Value = limiterConfig.ThresholdAsc;
                destination.OfType<LimitThreshold2>().Single().Value = limiterConfig.ThresholdHi;
                destination.OfType<LimitHideThreshold2>().Single().Value = limiterConfig.IsThresholdHiHidden;
                destination.OfType<LimitTwinMode>().Single().Value = limiterConfig.IsVxMode;
                m.Destination.LimiterValues.OfType<LimitHideExcursionMode>().Single().Value = limiterConfig.IsVxModeHidden;
            });
        }

        private void ApplyAmpGain(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var index = 0;
            var outputPair = target.Outputs.Select(d => new
            {
                Destination = d,
                Source = config.OutputChannels[index++]
            }).ToList();

            outputPair.ForEach(m =>
            {
                var gainConfig = m.Source.XOver.AscAmpGain;
                var destination = m.Destination.Values;

                // Without an AscAmpGain block in the preset channel, the output's amp gain is set
                // to 32 instead.
                if (gainConfig != null)
                {
                    destination.OfType<AmpGain>().Single().Value = gainConfig.AmpGain;
                } else
                {
                    destination.OfType<AmpGain>().Single().Value = 32;
                }
            });
        }

        #endregion Methods
    }
}
