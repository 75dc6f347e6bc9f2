namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    ///     Data object returned by <see cref="IFirFileReaderProvider"/> and others.
    /// </summary>
    public sealed class FirCurveFile
    {
        /// <summary>
        ///     Gets the curve values.
        /// </summary>
        /// <value>The curve values.</value>
        public float[] CurveValues { get; set; }

        /// <summary>
        ///     Gets the tap values.
        /// </summary>
        /// <value>The tap values.</value>
        public double[] TapValues { get; set; }

        /// <summary>
        ///     Gets the sample rate string.
        /// </summary>
        /// <value>The sample rate string.</value>
        public string SampleRateString { get; set; }

        /// <summary>
        ///     Gets the file name.
        /// </summary>
        /// <value>
        ///     The file name.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        ///     Gets the controls.
        /// </summary>
        /// <value>The controls.</value>
        public FirControls Controls { get; set; }

        /// <summary>
        ///     Gets the current error.
        /// </summary>
        /// <value>The current error.</value>
        public FileReadError Error { get; set; }
    }
}
