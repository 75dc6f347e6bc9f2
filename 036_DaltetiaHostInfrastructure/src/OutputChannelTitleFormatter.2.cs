namespace Daltetia.Host.Infrastructure
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Prism.Mvvm;
    using Daltetia.Data;
    using Daltetia.IO;

    /// <summary>
    ///     Once constructed monitors changes in the output dsp provided which modifies title such it is appropriate to an output or bridge type title.
    /// </summary>
    [Obsolete]
    public sealed class OutputChannelTitleFormatter
    {
        /// <summary>
        /// The title
        /// </summary>
        private string _title;

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title => this._title;

        /// <summary>Initializes a new instance of the <see cref="OutputChannelTitleFormatter"/> class.</summary>
        /// <param name="dsp">The dsp.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="changed">The changed callback.</param>
        public OutputChannelTitleFormatter(IOutputDspModel dsp, string prefix, System.Action<string> changed)
        {
            // Blank parts are dropped so an empty prefix gives "3" rather than " 3"; prefix "Out"
            // gives "Out 3".
            Func<string> normal = () => String.Join(" ", new string[] { prefix, dsp.ChannelNo.ToString() }.Where(b => !String.IsNullOrWhiteSpace(b)));
            // Bridged titles join both channel numbers: prefix "Out", channel 3 and partner 4 give
            // "Out 3+4".
            Func<string> bridge = () => String.Join(" ", new string[] { prefix, $"{dsp.ChannelNo}+{dsp.BridgeConfiguration.PartnerChannel.ChannelNo}" }.Where(b => !String.IsNullOrWhiteSpace(b)));

            this._title = normal();

            // Without bridging the title is fixed and no handler is attached, so changed is never
            // called.
            if (!dsp.BridgeConfiguration.IsEnabled)
            {
                return;
            }

            // Single() requires exactly one AmpBridge among the bridge values and throws
            // otherwise.
            AmpBridge bridger = dsp.BridgeConfiguration.Values.OfType<AmpBridge>().Single();
            if (bridger.Value)
            {
                this._title = bridge();
            }

            bridger.PropertyChanged += (s,e) =>
            {
                string newTitle = bridger.Value ? bridge() : normal();
                // The callback runs only when the text actually changes, so property changes that
                // leave the bridge state the same stay silent.
                if (this._title != newTitle)
                {
                    this._title = newTitle;
                    changed(this._title);
                }
            };
        }
    }
}
