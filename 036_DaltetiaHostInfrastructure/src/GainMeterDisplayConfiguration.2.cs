namespace Daltetia.Host.Infrastructure
{
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;

    using Daltetia.Configuration;
    using Daltetia.IO.Utils;
    using Daltetia.IO;
    using Daltetia.Data;

    /// <summary>
    /// GainMeterDisplayConfiguration serves to contain the minimum and maximum display values to be used on a display response curve 
    /// meant to display a range of gain.
    /// </summary>
    public sealed class GainMeterDisplayConfiguration
    {
        /// <summary>
        ///  Gets the minimum value.
        /// </summary>
        /// <value>The minimum.</value>
        public double Minimum { get; }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>The maximum value.</value>
        public double Maximum { get; }

        /// <summary>Initializes a new instance of the <see cref="GainMeterDisplayConfiguration"/> class.</summary>
        public GainMeterDisplayConfiguration()
        {
            // Fixed display bounds of -49 to 20 for the gain curve; nothing here reads them from
            // the device.
            this.Maximum = 20;
            this.Minimum = -49;
        }
    }
}
