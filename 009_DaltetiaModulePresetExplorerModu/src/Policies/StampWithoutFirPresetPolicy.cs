/*
 * Preset policy shared by three model numbers that applies base outputs then VxLimiter, with
 * validation warning only when a preset channel holds FIR points.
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
    /// The attribute drops duplicate models and throws on an empty list; PresetBuilder takes the
    /// first imported policy whose list contains the device model, so a model listed here and in
    /// another policy goes to whichever comes first.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy), (SupportedModelTypes)3123, (SupportedModelTypes)3437, (SupportedModelTypes)3153)]
    public sealed class StampWithoutFirPresetPolicy : BasePresetConfigPolicy
    {
        /// <summary>
        /// Validates the specified target.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <param name="target">The target.</param>
        /// <returns>Validation message.</returns>
        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            this.ErrorMessage = new StringBuilder();

            var i = 0;
            var outputDspConfigs = target.Outputs.Select(d => new PresetOutputModel { Destination = d, Source = preset.OutputChannels[i++] }).ToList();

            // Scans all preset channels, and Any stops at the first hit, so one warning line is
            // added however many channels hold FIR points.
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
