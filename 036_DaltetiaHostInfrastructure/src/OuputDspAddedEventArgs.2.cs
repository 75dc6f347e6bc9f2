namespace Daltetia.Host.Infrastructure
{
    using Daltetia.Data;

    /// <summary>
    ///     <seealso cref="System.EventArgs"/> class for use by
    ///     <seealso cref="IOutputDspModelCollectionViewMonitor.TemplateAppliedEvent"/>
    /// </summary>
    public sealed class OuputDspAddedEventArgs : System.EventArgs
    {
        /// <summary>Gets or sets the output Dsp that has been added.</summary>
        public IOutputDspModel OutputDsp { get; set; }
    }
}
