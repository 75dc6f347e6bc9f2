/*
 * Loads and checks presets for the Stamp88C model. ApplyOutputs runs the base transfer and only
 * the VX limiter step, so neither FIR nor excursion limiter data is written. Validate returns up
 * to two warning lines: one for a low XMax limiter threshold and one when the preset has an
 * enabled output FIR point.
 */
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
    /// A policy which validates preset values against Stamp 88C (no fir/excursion limiter) constraints. This policy is
    /// applied to <see cref="DriveModuleLibraryEntry"/>s with a <see cref="IDriveModuleLibraryEntry.Model"/> value's
    /// respective <see cref="SupportedType"/> equal to <see cref="SupportedType.Stamp88C" />.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy),
        SupportedType.Stamp88C)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StampWithoutFirNoExcursionLimiterPresetPolicy : BasePresetConfigPolicy
    {
        [ImportingConstructor]
        internal StampWithoutFirNoExcursionLimiterPresetPolicy(
            ComponentNameResolverProvider componentNameResolverProvider,
            ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // ErrorMessage is reset so that both checks below start from no text.
            ErrorMessage = new StringBuilder();

            var destinationSourcePairs = target.Outputs
                                               .Select(
                                                   (d, i) =>
                                                       new PresetOutputModel
                                                       {
                                                           Destination = d,
                                                           Source = preset.OutputChannels[i]
                                                       })
                                               .ToList();

            // Only the first preset channels, as many as the device has outputs, are checked here.
            // An output with no XMax limiter never warns, and a threshold of 208 warns while 209
            // does not.
            if (destinationSourcePairs.Any(m => m.Source.XOver.XMaxLimiter?.Threshold < 209))
                ErrorMessage.AppendLine(Resource.ExcursionWarningPresetWarning);

            // Unlike the threshold check, this scans every preset output channel, including any
            // beyond the device's outputs. When both checks match, the threshold warning comes
            // first and the FIR warning second.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any(a => a.IsEnabled)))
                ErrorMessage.AppendLine(Resource.UnsupportedFirPresetWarning);

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// No FIR or excursion limiter step runs, so the enabled FIR points that Validate warns
        /// about are not written to the device.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputVxLimiter(config, target);
        }
    }
}
