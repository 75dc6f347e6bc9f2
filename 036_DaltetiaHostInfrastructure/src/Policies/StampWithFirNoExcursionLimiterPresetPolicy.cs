/*
 * Loads and checks presets for the Stamp88CII model, with a new instance for each MEF import.
 * ApplyOutputs adds the FIR and VX limiter steps after the base transfer but leaves out the
 * excursion limiter step. Validate warns when any checked preset output has an XMax limiter
 * threshold below 209.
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
    /// A policy which validates preset values against Stamp 88C II (with fir but without excursion limiter) constraints. This policy is
    /// applied to <see cref="DriveModuleLibraryEntry"/>s with a <see cref="IDriveModuleLibraryEntry.Model"/> value's
    /// respective <see cref="SupportedType"/> equal to <see cref="SupportedType.Stamp88CII" />.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy),
        SupportedType.Stamp88CII)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StampWithFirNoExcursionLimiterPresetPolicy : BasePresetConfigPolicy
    {
        [ImportingConstructor]
        internal StampWithFirNoExcursionLimiterPresetPolicy(
            ComponentNameResolverProvider componentNameResolverProvider, 
            ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {
        }

        /// <summary>
        /// Compared with IncludeAllPresetPolicy, only ApplyOutputExcursionLimiter is skipped, so
        /// this method writes no excursion limiter values from the preset to the device.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputsFir(config, target);
            ApplyOutputVxLimiter(config, target);
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // ErrorMessage is reset so each call reports only its own warnings.
            ErrorMessage = new StringBuilder();

            // Only Source is read by the check below. Pairing by index still needs a preset
            // channel for every device output, and preset channels beyond the device's outputs are
            // not checked.
            var destinationSourcePairs = target.Outputs
                                               .Select(
                                                   (d, i) =>
                                                       new PresetOutputModel
                                                       {
                                                           Destination = d,
                                                           Source = preset.OutputChannels[i]
                                                       })
                                               .ToList();

            // Outputs with no XMax limiter never warn. A threshold of 150 on any checked output
            // adds the excursion warning once, while 209 or above does not.
            if (destinationSourcePairs.Any(m => m.Source.XOver.XMaxLimiter?.Threshold < 209))
                ErrorMessage.AppendLine(Resource.ExcursionWarningPresetWarning);

            return ErrorMessage.ToString();
        }
    }
}
