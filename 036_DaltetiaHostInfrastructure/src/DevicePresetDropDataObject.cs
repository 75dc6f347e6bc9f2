/*
 * Pairs a set of dropped device presets with the device they belong to.
 */
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure
{
    public sealed class DevicePresetDropDataObject
    {
        public IEnumerable<DeviceDragDropPreset> Presets { get; set; }
        public IDevice Device { get; set; }
    }
}
