/*
 * Describes a drive module's input channel, logical name, output DSP models and source device.
 */
using Daltetia.Data;
using Daltetia.IO;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    public interface IDriveModule
    {
        IInputChannel Input { get; }

        string LogicalName { get; }

        IEnumerable<IOutputDspModel> Outputs { get; }

        IDevice SourceDevice { get; }

        /// <summary>
        /// The out reason is a DriveModulePresetApplicationReason value, such as OemMismatched.
        /// </summary>
        bool CanApply(IDriveModuleLibraryPreset preset, out DriveModulePresetApplicationReason reason);
    }
}
