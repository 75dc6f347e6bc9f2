/*
 * Pairs one device output with the preset output config checked against it.
 */
using Daltetia.Data;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Policies
{
    internal class PresetOutputModel
    {
        public IOutputDspModel Destination { get; set; }
        public OutputDspConfig Source { get; set; }
    }
}
