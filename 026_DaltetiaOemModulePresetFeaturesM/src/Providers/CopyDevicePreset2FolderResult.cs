/*
 * Holds the outcome of copying presets from one device: the device and its per-preset failures.
 */
using Daltetia.IO;
using Daltetia.ModulePreset.Infrastructure.Exceptions;
using System.Collections.Generic;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    class CopyDevicePreset2FolderResult
    {

        public IDevice Device { get; set; }


        /// <summary>
        /// An empty list means every preset was stored.
        /// </summary>
        public List<DropCopyDevicePresetToFolderLevelException> Exceptions { get; set; }
    }
}
