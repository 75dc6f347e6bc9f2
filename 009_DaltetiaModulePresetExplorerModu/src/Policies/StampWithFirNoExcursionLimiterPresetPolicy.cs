/*
 * Preset policy picked for one model number: applying it runs the base output, FIR and VxLimiter
 * steps on the drive module, and validating warns when a paired preset channel carries an
 * excursion limiter.
 */
namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Data;
    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.Infrastructure.IoC;
    using Daltetia.ModuleConfig;
    using Daltetia.ModulePreset.Explorer.Module.Properties;

    /// <summary>
    /// Stamps presets with FIR, applying limiter settings.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), (SupportedModelTypes)3688)]
    public sealed class StampWithFirNoExcursionLimiterPresetPolicy : BasePresetConfigPolicy
    {
        /// <summary>
        /// Applies the outputs.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="target">The target.</param>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target)
        {
            // The three base steps run in this order against the same target.
            base.ApplyOutputs(config, target);
            base.ApplyOutputsFir(config, target);
            base.ApplyOutputVxLimiter(config, target);
        }

        /// <summary>
        /// Validates the specified target.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="target">The target.</param>
        /// <returns>Validation message.</returns>
        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // A fresh builder per call keeps warnings from earlier validations out of this result.
            this.ErrorMessage = new StringBuilder();

            var i = 0;
            // Pairs outputs with preset channels by position through the captured counter; ToList
            // runs it once, so 2 outputs over 4 channels use channels 0 and 1, while fewer
            // channels than outputs throws.
            var outputDspConfigs = target.Outputs.Select(d => new PresetOutputModel { Destination = d, Source = preset.OutputChannels[i++] }).ToList();

            if (outputDspConfigs.Any(m => m.Source.XOver.XMaxLimiter != null))
            {
                this.ErrorMessage.AppendLine(Resources.ExcursionWarningPresetWarning);
            }

            return this.ErrorMessage.ToString();
        }
    }
}
