/*
 * Loads and checks presets for the Stamp44M, Stamp44C and Stamp48M models. ApplyOutputs runs the
 * base transfer followed by the excursion limiter and VX limiter steps, leaving out the FIR step.
 * Validate warns only when a preset output has an enabled FIR point and makes no threshold check.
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
    /// A policy which validates preset values against Stamp 44 (no fir) constraints. This policy is
    /// applied to <see cref="DriveModuleLibraryEntry"/>s with a <see cref="IDriveModuleLibraryEntry.Model"/> value's
    /// respective <see cref="SupportedType"/> equal to <see cref="SupportedType.Stamp44M" />,
    /// <see cref="SupportedType.Stamp44C" />, or <see cref="SupportedType.Stamp48M" />.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy),
        SupportedType.Stamp44M,
        SupportedType.Stamp44C,
        SupportedType.Stamp48M)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class StampWithoutFirPresetPolicy : BasePresetConfigPolicy
    {
        [ImportingConstructor]
        internal StampWithoutFirPresetPolicy(
            ComponentNameResolverProvider componentNameResolverProvider, 
            ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {
        }

        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            // Every preset output channel is scanned, whatever the device's output count. The
            // warning line is added once even when several channels have enabled FIR points; with
            // none, the result holds no warning text.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any(a => a.IsEnabled)))
                ErrorMessage.AppendLine(Resource.UnsupportedFirPresetWarning);

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// Unlike the Stamp88C policy, the excursion limiter step does run here. The FIR step does
        /// not, so FIR points never reach the device through this policy.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputExcursionLimiter(config, target);
            ApplyOutputVxLimiter(config, target);
        }
    }
}
