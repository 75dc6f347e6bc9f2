/*
 * Preset policy for one model number that applies the base outputs and VxLimiter with no FIR step,
 * and whose validation warns about excursion limiters and about FIR points in any preset channel.
 */
namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using Data;
    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.Infrastructure.IoC;
    using Daltetia.ModuleConfig;
    using Daltetia.ModulePreset.Explorer.Module.Properties;

    /// <summary>
    /// Stamps the without FIR preset policy.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), (SupportedModelTypes)3124)]
    public sealed class StampWithoutFirNoExcursionLimiterPresetPolicy : BasePresetConfigPolicy
    {
        /// <summary>
        /// Validates the specified target.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="target">The target.</param>
        /// <returns>Validation message.</returns>
        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // Reset per call so each result holds only this call's warnings; with nothing found
            // the result is an empty string.
            this.ErrorMessage = new StringBuilder();

            var i = 0;
            // Same positional pairing as the FIR policy: output n takes preset channel n, so the
            // preset needs at least as many channels as the target has outputs.
            var outputDspConfigs = target.Outputs.Select(d => new PresetOutputModel { Destination = d, Source = preset.OutputChannels[i++] }).ToList();

            if (outputDspConfigs.Any(m => m.Source.XOver.XMaxLimiter != null))
            {
                this.ErrorMessage.AppendLine(Resources.ExcursionWarningPresetWarning);
            }

            // Checks every preset channel, not just the paired ones, so a FIR point on a channel
            // beyond the target's outputs still adds the warning.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any()))
            {
                this.ErrorMessage.AppendLine(Resources.UnsupportedFirPresetWarning);
            }
            
            return this.ErrorMessage.ToString();
        }

        /// <summary>
        /// Applies the outputs.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="target">The target.</param>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target)
        {
            base.ApplyOutputs(config, target);
            base.ApplyOutputVxLimiter(config, target);
        }
    }
}
