/*
 * Builds a display title for an output channel: its number, or its number plus the bridge
 * partner's number while bridged. When bridging is enabled, it watches the single AmpBridge value
 * and raises Changed only when the title actually differs.
 */
using System;
using System.Linq;

using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    public sealed class OutputChannelTitleObserver
    {
        public OutputChannelTitleObserver(IOutputDspModel dsp)
        {
            Func<String> ch = () =>
                dsp.ChannelNo.ToString();

            Func<String> br = () =>
                $"{dsp.ChannelNo}+{dsp.BridgeConfiguration.PartnerChannel.ChannelNo}";

            Title = ch();

            // With bridging disabled no handler is attached, so Title stays the plain number and
            // Changed never fires.
            if (!dsp.BridgeConfiguration.IsEnabled) return;

            var bridger = dsp.BridgeConfiguration
                .Values
                .OfType<AmpBridge>()
                .Single();

            if (bridger.Value) Title = br();
            
            bridger.PropertyChanged += (s, e) =>
            {
                var newTitle = bridger.Value ? br() : ch();

                // Channel 3 bridged to 4 becomes "3+4"; repeated notifications with an unchanged
                // value raise nothing.
                if (Title != newTitle)
                {
                    Title = newTitle;
                    Changed?.Invoke(this, new OutputChannelTitleChangedEventArgs { NewTitle = Title });
                }
            };
        }

        public String Title { get; private set; }
        public event EventHandler<OutputChannelTitleChangedEventArgs> Changed;
    }
}
