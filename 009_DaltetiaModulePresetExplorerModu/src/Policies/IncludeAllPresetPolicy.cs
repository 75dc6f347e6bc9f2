/*
 * Registers this policy for six drive module model types and, when a preset is applied, runs the
 * base output step followed by the FIR, excursion limiter and Vx limiter steps from the base
 * class.
 */
using JetBrains.Annotations;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.ModuleConfig;
using System.ComponentModel.Composition;

namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
  [UsedImplicitly]
  [ExportPresetPolicyFeature(typeof(IDriveModulePresetPolicy),
    SupportedModelTypes.Stamp44MF,
    SupportedModelTypes.MAStamp44MF_IK42,
    SupportedModelTypes.MAStamp44MF_IK41,
    SupportedModelTypes.Stamp44CF,
    SupportedModelTypes.Stamp48MII,
    SupportedModelTypes.MAStamp48MII)]
  public class IncludeAllPresetPolicy : BasePresetConfigPolicy
  {
    internal override void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target)
    {
      // The four base steps always run together, in this fixed order, on the same preset and
      // target.
      base.ApplyOutputs(config, target);
      base.ApplyOutputsFir(config,target);
      base.ApplyOutputExcursionLimiter(config, target);
      base.ApplyOutputVxLimiter(config,target);
    }

    public override string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
    {
      // Performs no checks on either argument and gives the same empty message for every input.
      return "";
    }
  }
}
