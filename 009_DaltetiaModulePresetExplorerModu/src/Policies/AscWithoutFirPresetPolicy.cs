/*
 * Copies a library preset's output settings onto an Asc48 drive module, leaving out FIR data, and
 * validates the preset against what this model takes. Validate collects up to two warnings, one
 * line each: a positive VX threshold on any output channel, and FIR points on any output channel.
 * ApplyOutputs runs the base output and excursion limiter steps, then the VX limiter copy, which
 * writes every VX limiter field, threshold included. Both methods pair outputs and preset channels
 * by position.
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
    /// Exported for Asc48, which takes neither FIR data nor a threshold limit.
    /// </summary>
    [ExportPresetPolicyFeature(contract: typeof(IDriveModulePresetPolicy), SupportedModelTypes.Asc48)]
    public sealed class AscWithoutFirPresetPolicy : BasePresetConfigPolicy, IDriveModulePresetPolicy
    {
        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // A fresh builder per call means earlier warnings never carry over.
            ErrorMessage = new StringBuilder();

            var i = 0;

            // ToList runs the index-counting projection once; a second enumeration would keep
            // incrementing i and misalign the channels.
            var output = target.Outputs
                .Select(d => new PresetOutputModel { Destination = d, Source = preset.OutputChannels[i++] })
                .ToList();

            // threshold limit must always be zero
            // Note: overshoot is different type!
            var vxLimiterPreset = output.Any(m => m.Source.XOver.VxLimiter.Threshold > 0);

            // A channel counts as carrying FIR data when its OutputFirPoints has at least one
            // point; an empty list passes.
            var firPreset = output.Any(m => m.Source.Eq.OutputFirPoints.Any());

            if (vxLimiterPreset)
            {
                ErrorMessage.AppendLine(Properties.Resources.ThresholdLimitWarningPresetWarning);
            }

            if (firPreset)
            {
                ErrorMessage.AppendLine(Properties.Resources.UnsupportedFirPresetWarning);
            }

            // When both conditions hold, the result has the threshold warning first and the FIR
            // warning second; when neither holds, it is empty.
            return ErrorMessage.ToString();
        }

        /// <summary>
        /// There is no ApplyOutputsFir call here, unlike the FIR policy, so FIR points in the
        /// preset are not copied.
        /// </summary>
        internal override void ApplyOutputs(ModuleConfig.IDriveModuleLibraryPreset config, DriveModule target)
        {
            base.ApplyOutputs(config, target);  // base implementation does not consider fir filter!
            base.ApplyOutputExcursionLimiter(config, target);  
            ApplyOutputVxLimiter(config, target);
        }

        /// <summary>
        /// Uses the same field mapping as the FIR policy; Single throws if an output lacks any of
        /// these limiter entries or holds duplicates.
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
                dst.OfType<Data.LimitTwinMode>().Single().Value = src.IsVxMode;
                dst.OfType<Data.LimitHideExcursionMode>().Single().Value = src.IsVxModeHidden;
            });
        }
    }
}
