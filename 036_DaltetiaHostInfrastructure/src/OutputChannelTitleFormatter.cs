/*
 * Builds the displayed title of an output channel: its number, or "channel+partner" while amp
 * bridging is enabled and switched on. Both classes set the title once in the constructor and,
 * only when bridging is enabled, recompute it on each PropertyChanged from the single AmpBridge
 * value. The obsolete formatter adds an optional prefix and reports changes through a callback,
 * while the observer has no prefix and raises Changed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    [Obsolete]
    public sealed class OutputChannelTitleFormatter
    {
        string _title;

        public string Title => _title;

        public OutputChannelTitleFormatter(IOutputDspModel dsp, string prefix, Action<string> changed)
        {
            _title = getTitle();

            if (dsp.BridgeConfiguration.IsEnabled == false)
                return;

            // Single() needs exactly one AmpBridge value among the bridge configuration values
            // once bridging is enabled.
            var bridger = dsp.BridgeConfiguration.Values.OfType<AmpBridge>().Single();

            if (bridger.Value == true)
                _title = getBridgedTitle();

            // Without bridging the title never changes after construction.
            bridger.PropertyChanged += Bridger_PropertyChanged;

            void Bridger_PropertyChanged(object s, PropertyChangedEventArgs e)
            {
                string title = bridger.Value ? getBridgedTitle() : getTitle();

                // Any property change on the bridge triggers a recompute, but the callback runs
                // only when the text differs.
                if (_title != title)
                {
                    _title = title;
                    changed(_title);
                }
            }

            // A blank prefix is dropped, so prefix "Out" with channel 3 gives "Out 3", and a null
            // prefix gives "3".
            string getTitle()
                => string.Join(" ", new[] { prefix, dsp.ChannelNo.ToString() }.Where(a => !string.IsNullOrWhiteSpace(a)));

            // With prefix "Out", channel 3 and partner 4, this gives "Out 3+4".
            string getBridgedTitle()
                => string.Join(" ", new[] { prefix, $"{dsp.ChannelNo}+{dsp.BridgeConfiguration.PartnerChannel.ChannelNo}" }.Where(a => !string.IsNullOrWhiteSpace(a)));
        }
    }

    /// <summary>
    /// Same title logic as the formatter, without a prefix, and reporting changes through the
    /// Changed event.
    /// </summary>
    public sealed class OutputChannelTitleObserver
    {
        public string Title { get; private set; }

        public event EventHandler<OutputChannelTitleChangedEventArgs> Changed;

        public OutputChannelTitleObserver(IOutputDspModel dsp)
        {
            Title = getTitle();

            if (dsp.BridgeConfiguration.IsEnabled == false)
                return;

            var bridger = dsp.BridgeConfiguration.Values.OfType<AmpBridge>().Single();

            if (bridger.Value == true)
                Title = getBridgedTitle();

            bridger.PropertyChanged += Bridger_PropertyChanged;

            void Bridger_PropertyChanged(object s, PropertyChangedEventArgs e)
            {
                var newTitle = bridger.Value ? getBridgedTitle() : getTitle();

                if (Title != newTitle)
                {
                    Title = newTitle;
                    Changed?.Invoke(this, new OutputChannelTitleChangedEventArgs() { NewTitle = Title });
                }
            }

            string getTitle()
                => dsp.ChannelNo.ToString();

            // Channel 3 bridged with partner 4 gives "3+4".
            string getBridgedTitle()
                => string.Format($"{dsp.ChannelNo}+{dsp.BridgeConfiguration.PartnerChannel.ChannelNo}");
        }
    }
}
