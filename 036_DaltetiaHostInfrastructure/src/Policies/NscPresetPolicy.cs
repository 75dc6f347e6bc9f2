/*
 * Loads and checks presets for the NSC24, NSC46 and NSC48 models, with a new instance for each MEF
 * import under IDriveModulePresetPolicy. ApplyOutputs copies each preset output channel onto the
 * device output at the same index. It runs the base transfer, then FIR, then a VX limiter mapping
 * overridden here, then an amplifier gain step; it has no excursion limiter step. Validate pairs
 * outputs the same way and only warns about low XMax limiter thresholds. Both paths need the
 * preset to have an output channel for every device output.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Properties;
using Daltetia.ModuleConfig;
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.Host.Infrastructure.Policies
{
    using SupportedType = SupportedModelTypes;

    /// <summary>
    /// A policy which validates preset values against NSC (no excursion limiter) constraints. This policy is
    /// applied to <see cref="DriveModuleLibraryEntry"/>s with a <see cref="IDriveModuleLibraryEntry.Model"/> value's
    /// respective <see cref="SupportedType"/> equal to <see cref="SupportedType.NSC24" />,
    /// <see cref="SupportedType.NSC46" />, or <see cref="SupportedType.NSC48" />.
    /// </summary>
    [ExportPresetPolicyFeature(typeof (IDriveModulePresetPolicy),
        SupportedType.NSC24,
        SupportedType.NSC46,
        SupportedType.NSC48)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class NscPresetPolicy : BasePresetConfigPolicy
    {
        [ImportingConstructor]
        internal NscPresetPolicy(
            ComponentNameResolverProvider componentNameResolverProvider,
            ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {
        }

        /// <summary>
        /// Because ApplyOutputVxLimiter is overridden below, this call reaches the NSC version
        /// rather than the base one. ApplyAmpGain runs last, so each output's AmpGain ends up with
        /// either the preset value or the fallback.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputsFir(config, target);
            ApplyOutputVxLimiter(config, target);
            ApplyAmpGain(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // ErrorMessage is rebuilt on each call so that warnings from an earlier validation
            // never carry into this result.
            ErrorMessage = new StringBuilder();

            // Device output i is paired with preset output channel i. A preset with fewer output
            // channels than the device has outputs makes the indexer fail, while extra preset
            // channels are never looked at.
            var destinationSourcePairs = target.Outputs
                                               .Select(
                                                   (d, i) =>
                                                       new PresetOutputModel
                                                       {
                                                           Destination = d,
                                                           Source = preset.OutputChannels[i]
                                                       })
                                               .ToList();

            // Through the null-conditional, an output without an XMax limiter compares null < 209,
            // which is false, so it never warns. A threshold of 200 adds the line and 209 does
            // not; the line is appended once however many outputs match.
            if (destinationSourcePairs.Any(m => m.Source.XOver.XMaxLimiter?.Threshold < 209))
                ErrorMessage.AppendLine(Resource.ExcursionWarningPresetWarning);

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// Replaces the base VX limiter step for NSC models by writing each field of the preset's
        /// VxLimiter into the matching typed entry of the output's LimiterValues. Single() throws
        /// if an output holds none, or more than one, entry of a given type, so each listed limiter
        /// type must appear exactly once per output. VxLimiter must also be non-null, since it is
        /// dereferenced without a check.
        /// </summary>
        internal override void ApplyOutputVxLimiter(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var destinationSourcePairs = target.Outputs
                                               .Select((d, i) => new
                                               {
                                                   Destination = d,
                                                   Source = config.OutputChannels[i]
                                               })
                                               .ToList();

            destinationSourcePairs.ForEach(m =>
            {
                var source = m.Source.XOver.VxLimiter;
                var destination = m.Destination.LimiterValues;

                destination.OfType<LimitHeadroom1>()
                           .Single()
                           .Value = source.Overshoot;
                destination.OfType<LimitHideHeadroom1>()
                           .Single()
                           .Value = source.IsOvershootHidden;
                destination.OfType<LimitHeadroom2>()
                           .Single()
                           .Value = source.OvershootHi;
                destination.OfType<LimitHideHeadroom2>()
                           .Single()
                           .Value = source.IsOvershootHiHidden;
                destination.OfType<LimitSplitFrequency>()
                           .Single()
                           .Value = source.VxFrequency;
                destination.OfType<LimitHideSplitFrequency>()
                           .Single()
                           .Value = source.IsVxFrequencyHidden;
                destination.OfType<LimitThreshold1>()
                           .Single()
                           .Value = source.ThresholdAsc;
                destination.OfType<LimitThreshold2>()
                           .Single()
                           .Value = source.ThresholdHi;
                destination.OfType<LimitHideThreshold2>()
                           .Single()
                           .Value = source.IsThresholdHiHidden;
                destination.OfType<LimitTwinMode>()
                           .Single()
                           .Value = source.IsVxMode;
                destination.OfType<LimitHideExcursionMode>()
                           .Single()
                           .Value = source.IsVxModeHidden;
                });
        }

        /// <summary>
        /// Sets each output's AmpGain entry in Values, not LimiterValues, from the preset's
        /// AscAmpGain when present, and otherwise to 32.0. For example, an output whose preset
        /// channel has no AscAmpGain gets 32.0 whatever gain the device held before. AmpGain must
        /// appear exactly once in Values for Single() to succeed.
        /// </summary>
        private void ApplyAmpGain(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var destinationSourcePairs = target.Outputs
                .Select((d, i) => new
                {
                    Destination = d,
                    Source = config.OutputChannels[i]
                })
                .ToList();

            destinationSourcePairs.ForEach(m =>
            {
                var source = m.Source.XOver.AscAmpGain;
                var destination = m.Destination.Values;

                if (source != null)
                {
                    destination.OfType<AmpGain>().Single().Value = source.AmpGain;
                }
                else
                {
                    destination.OfType<AmpGain>().Single().Value = 32.0; // NSC ASC default
                }
            });
        }
    }
}
