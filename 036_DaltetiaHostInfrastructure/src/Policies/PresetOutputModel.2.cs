/*
 * Pairs a drive module output with the preset output channel whose settings are applied to or
 * checked against it.
 */
namespace Daltetia.Host.Infrastructure.Policies
{
    using Daltetia.Data;
    using Daltetia.ModuleConfig;

    internal class PresetOutputModel
    {
        #region Properties

        public IOutputDspModel Destination { get; set; }
        public OutputDspConfig Source { get; set; }

        #endregion Properties
    }
}
