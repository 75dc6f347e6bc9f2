/*
 * Copies a library preset's output settings onto a drive module for the Asc48MII and MAAsc48MII
 * models, and checks the preset before that copy. ApplyOutputs runs the shared base output, FIR
 * and excursion limiter steps, then the VX limiter step defined here. Validate and
 * ApplyOutputVxLimiter both pair the module's outputs with the preset's output channels by
 * position, so the nth output takes OutputChannels[n].
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    /// <summary>
    /// Exported for Asc48MII and MAAsc48MII, which accept FIR data; only a nonzero VX threshold
    /// produces a warning.
    /// </summary>
    [ExportPresetPolicyFeature(contract: typeof(IDriveModulePresetPolicy), SupportedModelTypes.Asc48MII, SupportedModelTypes.MAAsc48MII)]
    public sealed class AscWithFirPresetPolicy : BasePresetConfigPolicy
    {
        internal override void ApplyOutputs(ModuleConfig.IDriveModuleLibraryPreset config, DriveModule target)
        {
            base.ApplyOutputs(config, target);
            // The FIR step is what sets this policy apart from the Asc48 policy, which skips it.
            base.ApplyOutputsFir(config, target);
            base.ApplyOutputExcursionLimiter(config, target);
            ApplyOutputVxLimiter(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // A new builder on each call keeps warnings from an earlier validation out of this
            // result.
            ErrorMessage = new StringBuilder();

            var i = 0;

            // The counter i is bumped inside the lambda, so ToList matters: it runs the projection
            // exactly once, whereas enumerating the query again would keep counting and read the
            // wrong channels.
            var output = target.Outputs
                .Select(d => new PresetOutputModel { Destination = d, Source = preset.OutputChannels[i++] })
                .ToList();

            // Only a positive threshold warns; zero or negative values pass silently.
            var vxLimiterPreset = output.Any(m => m.Source.XOver.VxLimiter.Threshold > 0);
            
            if (vxLimiterPreset)
            {
                ErrorMessage.AppendLine(Properties.Resources.ThresholdLimitWarningPresetWarning);
            }

            // Empty string when no channel warns.
            return ErrorMessage.ToString(); 
        }
        
        /// <summary>
        /// Single throws unless each output's LimiterValues holds exactly one entry of every type
        /// written here. A module that lacks one of them stops the copy partway, after earlier
        /// outputs have already been written.
        /// </summary>
        internal override void ApplyOutputVxLimiter(ModuleConfig.IDriveModuleLibraryPreset config, DriveModule target)
        {
            var i = 0;

            var output = target.Outputs.Select(d => new
            {
                Destination = d,
                Source = config.OutputChannels[i++]
            }).ToList();

            output.ForEach(m =>
            {
                var src = m.Source.XOver.VxLimiter;
                var dst = m.Destination.LimiterValues;

                dst.OfType<Data.LimitHeadroom1>().Single().Value = src.Overshoot;
                dst.OfType<Data.LimitHideHeadroom1>().Single().Value = src.IsOvershootHidden;
                dst.OfType<Data.LimitHeadroom2>().Single().Value = src.OvershootHi;
                dst.OfType<Data.LimitHideHeadroom2>().Single().Value = src.IsOvershootHiHidden;
                dst.OfType<Data.LimitSplitFrequency>().Single().Value = src.VxFrequency;
                dst.OfType<Data.LimitHideSplitFrequency>().Single().Value = src.IsVxFrequencyHidden;
                dst.OfType<Data.LimitThreshold1>().Single().Value = src.Threshold;
                dst.OfType<Data.LimitHideThreshold>().Single().Value = src.IsThresholdHidden;
                dst.OfType<Data.LimitThreshold2>().Single().Value = src.ThresholdHi;
                dst.OfType<Data.LimitHideThreshold2>().Single().Value = src.IsThresholdHiHidden;
                // The twin-mode slot takes IsVxMode, and its hide flag goes into the
                // excursion-mode slot.
                dst.OfType<Data.LimitTwinMode>().Single().Value = src.IsVxMode;
                dst.OfType<Data.LimitHideExcursionMode>().Single().Value = src.IsVxModeHidden;
            });
        }
    }
}
