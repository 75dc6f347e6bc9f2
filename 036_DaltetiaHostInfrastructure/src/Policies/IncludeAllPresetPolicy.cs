/*
 * Loads presets for Stamp44MF, Stamp44CF, Stamp48MII and their MA variants without raising any
 * warning; MEF creates a new instance for each import under the IDriveModulePresetPolicy contract.
 */
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.Host.Infrastructure.Policies
{
    using SupportedType = SupportedModelTypes;

    /// <summary>
    /// A policy which loads all preset values without checking any hardware compatibility.
    /// </summary>
    [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy),
        SupportedType.Stamp44MF,
        SupportedType.MAStamp44MF_IK42, 
        SupportedType.MAStamp44MF_IK41,
        SupportedType.Stamp44CF,
        SupportedType.Stamp48MII,
        SupportedType.MAStamp48MII)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IncludeAllPresetPolicy : BasePresetConfigPolicy
    {
        [ImportingConstructor]
        internal IncludeAllPresetPolicy(
            ComponentNameResolverProvider componentNameResolverProvider, 
            ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
            : base(componentNameResolverProvider, allPassPolicyFactory)
        {
        }

        /// <summary>
        /// Runs all three extra output steps after the base transfer: FIR, excursion limiter and VX
        /// limiter. The other policies in this folder apply only some of these.
        /// </summary>
        internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            base.ApplyOutputs(config, target, isForDeviceMemory);

            ApplyOutputsFir(config, target);
            ApplyOutputExcursionLimiter(config, target);
            ApplyOutputVxLimiter(config, target);
        }

        /// <summary>
        /// No check is made on the preset or the target, so this policy never produces warning
        /// text.
        /// </summary>
        public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            return "";
        }
    }
}
