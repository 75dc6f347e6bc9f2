/*
 * Two exported preset policies copy a library preset's per-output settings onto a drive module:
 * one for the two model types with FIR support and one for the model without it. Each pairs target
 * outputs with preset output channels by position, using a counter captured in a Select lambda,
 * and calls ToList so the pairing runs once and in order. ApplyOutputs runs the base
 * implementation first, then the model's extra stages, ending with the limiter values and the
 * amplifier gain. Validate resets ErrorMessage and returns its text; only the policy without FIR
 * ever adds a message.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;

using Daltetia.Data;
using Daltetia.ModuleConfig;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Properties;

namespace Daltetia.Host.Infrastructure.Policies
{
    /// <summary>
    /// NonShared creation gives every import its own instance, so the ErrorMessage that Validate
    /// rebuilds belongs to that instance alone.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.Asc48MII, SupportedModelTypes.MAAsc48MII)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AscWithFirPresetPolicy : BasePresetConfigPolicy
    {
        [ImportingConstructor]
        internal AscWithFirPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider,
                                        ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {

        }

        /// <summary>
        /// The base settings are applied first, then the FIR stage that only this policy runs, then
        /// the excursion limiter, VX limiter and amplifier gain stages, in that order.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            base.ApplyOutputsFir(config, target);
            base.ApplyOutputExcursionLimiter(config, target);
            ApplyOutputVxLimiter(config, target);
            ApplyAmpGain(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // A new builder on every call keeps text from an earlier validation out of this
            // result.
            ErrorMessage = new StringBuilder();

            // The counter pairs the Nth target output with OutputChannels[N], so the preset needs
            // at least as many output channels as the target has outputs.
            int i = 0;

            var outputMappings = target.Outputs.Select(d => new PresetOutputModel()
                                                     {
                                                         Destination = d,
                                                         Source = preset.OutputChannels[i++]
                                                     }).ToList();

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// Copies each preset channel's VX limiter settings onto the matching output's limiter
        /// values by value type.
        /// </summary>
        internal override void ApplyOutputVxLimiter(IDriveModuleLibraryPreset config, DriveModule target)
        {
            int i = 0;
            // ToList runs the Select at once, so the counter advances exactly once per output
            // before any value is written.
            var mappings = target.Outputs.Select(d => new { Destination = d,
                                    Source = config.OutputChannels[i++] }).ToList();


            mappings.ForEach(m =>
            {
                var newValues = m.Source.XOver.VxLimiter;
                var values = m.Destination.LimiterValues;

                // Each Single call needs exactly one value of that type in the output's limiter
                // list and throws if there are none or several.
                values.OfType<LimitHeadroom1>().Single().Value = newValues.Overshoot;
                values.OfType<LimitHideHeadroom1>().Single().Value = newValues.IsOvershootHidden;
                values.OfType<LimitHeadroom2>().Single().Value = newValues.OvershootHi;
                values.OfType<LimitHideHeadroom2>().Single().Value = newValues.IsOvershootHiHidden;
                values.OfType<LimitSplitFrequency>().Single().Value = newValues.VxFrequency;
                values.OfType<LimitHideSplitFrequency>().Single().Value =  newValues.IsVxFrequencyHidden;
                values.OfType<LimitThreshold1>().Single().Value = newValues.ThresholdAsc;
                values.OfType<LimitThreshold2>().Single().Value = newValues.ThresholdHi;
                values.OfType<LimitHideThreshold2>().Single().Value = newValues.IsThresholdHiHidden;
                values.OfType<LimitTwinMode>().Single().Value = newValues.IsVxMode;
                // This reaches the same LimiterValues collection as values; the hidden flag for VX
                // mode is stored in the excursion mode hide value.
                m.Destination.LimiterValues.OfType<LimitHideExcursionMode>().Single().Value = newValues.IsVxModeHidden;
            });
        }

        /// <summary>
        /// Writes the amplifier gain into the output's general Values, not its limiter values,
        /// using the same positional pairing as the limiter stages.
        /// </summary>
        private void ApplyAmpGain(IDriveModuleLibraryPreset config, DriveModule target)
        {
            int i = 0;
            var mappings = target.Outputs.Select(d => new
                                                    {
                                                        Destination = d,
                                                        Source = config.OutputChannels[i++]
                                                    }).ToList();


            mappings.ForEach(m =>
            {
                var newValues = m.Source.XOver.AscAmpGain;
                var values = m.Destination.Values;

                // For example, a channel whose AscAmpGain is null leaves its output's AmpGain at
                // 32, while a stored gain is copied through unchanged.
                if (newValues != null)
                {
                    values.OfType<AmpGain>().Single().Value = newValues.AmpGain;
                }
                else
                {
                    values.OfType<AmpGain>().Single().Value = 32;
                }
            });
        }
    }

    /// <summary>
    /// Exported only for the model without FIR, so ApplyOutputs here has no FIR stage.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), SupportedModelTypes.Asc48)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AscWithoutFirPresetPolicy : BasePresetConfigPolicy, IDriveModulePresetPolicy
    {
        [ImportingConstructor]
        internal AscWithoutFirPresetPolicy(ComponentNameResolverProvider componentNameResolverProvider, ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {

        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            int i = 0;

            // Positional pairing as in the other policy: output N reads OutputChannels[N].
            var outputMappings = target.Outputs.Select(d => new PresetOutputModel()
                                                        {
                                                            Destination = d,
                                                            Source = preset.OutputChannels[i++]
                                                        }).ToList();

            // The warning is added once, however many channels or points are enabled; with four
            // channels and one enabled FIR point on the third, the result is a single warning
            // line.
            if (outputMappings.Any(m => m.Source.Eq.OutputFirPoints.Any(b => b.IsEnabled)))
            {
                ErrorMessage.AppendLine(Resource.UnsupportedFirPresetWarning);
            }

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// Same stage order as the FIR policy, minus the FIR step: base settings, excursion
        /// limiter, VX limiter, then amplifier gain.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);
            ApplyOutputExcursionLimiter(config, target);
            ApplyOutputVxLimiter(config, target);
            ApplyAmpGain(config, target);
        }

        /// <summary>
        /// Same mapping and writes as the FIR policy's VX limiter stage, including the rule that
        /// every limiter value type appears exactly once per output.
        /// </summary>
        internal override void ApplyOutputVxLimiter(IDriveModuleLibraryPreset config, DriveModule target)
        {
            int i = 0;
            var mappings = target.Outputs.Select(d => new
            {
                Destination = d,
                Source = config.OutputChannels[i++]
            }).ToList();


            mappings.ForEach(m =>
            {
                    var newValues = m.Source.XOver.VxLimiter;
                    var values = m.Destination.LimiterValues;

                    // Single throws if an output lacks this limiter value or holds more than one.
                    values.OfType<LimitHeadroom1>().Single().Value = newValues.Overshoot;
                    values.OfType<LimitHideHeadroom1>().Single().Value = newValues.IsOvershootHidden;
                    values.OfType<LimitHeadroom2>().Single().Value = newValues.OvershootHi;
                    values.OfType<LimitHideHeadroom2>().Single().Value = newValues.IsOvershootHiHidden;
                    values.OfType<LimitSplitFrequency>().Single().Value = newValues.VxFrequency;
                    values.OfType<LimitHideSplitFrequency>().Single().Value = newValues.IsVxFrequencyHidden;
                    values.OfType<LimitThreshold1>().Single().Value = newValues.ThresholdAsc;
                    values.OfType<LimitThreshold2>().Single().Value = newValues.ThresholdHi;
                    values.OfType<LimitHideThreshold2>().Single().Value = newValues.IsThresholdHiHidden;
                    values.OfType<LimitTwinMode>().Single().Value = newValues.IsVxMode;
                    m.Destination.LimiterValues.OfType<LimitHideExcursionMode>().Single().Value = newValues.IsVxModeHidden;
                });
        }

        private void ApplyAmpGain(IDriveModuleLibraryPreset config, DriveModule target)
        {
            // Each call starts its own counter at zero, so pairing restarts at the first output
            // for every stage.
            int i = 0;
            var mappings = target.Outputs.Select(d => new
                                                    {
                                                        Destination = d,
                                                        Source = config.OutputChannels[i++]
                                                    }).ToList();


            mappings.ForEach(m =>
            {
                var newValues = m.Source.XOver.AscAmpGain;
                var values = m.Destination.Values;

                // Presets without a stored amplifier gain get the default of 32, as for the FIR
                // model.
                if (newValues != null)
                {
                    values.OfType<AmpGain>().Single().Value = newValues.AmpGain;
                }
                else
                {
                    values.OfType<AmpGain>().Single().Value = 32;
                }
            });
        }
    }
}
