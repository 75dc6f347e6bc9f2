namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    using Daltetia.Data;
    using Daltetia.ModuleConfig;

    /// <summary>
    /// Simple view model for viewing the state of preset used in the preset viewer.
    /// </summary>
    internal class PresetOutputModel
    {
        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>
        /// The destination.
        /// </value>
        public IOutputDspModel Destination { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public OutputDspConfig Source { get; set; }
    }
}
