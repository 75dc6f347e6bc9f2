/*
 * Sends one command that clears a single overlay layer on one input channel. It first checks that
 * the channel is non-null, belongs to the given layout, and that the layer lies in the allowed
 * range, and only then packs channel and layer into one value and writes it to the flusher
 * entity's object and method through the endpoint.
 */
using Daltetia.Data;
using System;
using System.Linq;

namespace Daltetia.IO.Providers
{
    internal sealed class FlushModuleLayerCommand
    {
        private const int minLayerNumber = 1;
        private const int maxLayerNumber = 12; // NP-1983 Increased to 12 to reflect the 12 specific input channel layers for Theater2

        public void Execute(IInputChannel channel, int layerNumber, IDeviceModelLayout Layout, OverlayFlush flusher, IGarsanixEndpoint endpoint)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Membership is tested against the channels of the layout passed in, so a channel
            // taken from a different layout instance is rejected unless its equality says
            // otherwise.
            if (!Layout.InputChannels.ToList().Contains(channel))
            {
                throw new ArgumentException(Daltetia.IO.Providers.Properties.Resources.ExMsg7,
                    "channel");
            }

            // Both bounds are inclusive, so layers 1 through 12 pass and 0 or 13 throw.
            if (layerNumber < minLayerNumber ||
                layerNumber > maxLayerNumber)
            {
                ArgumentOutOfRangeException e = new ArgumentOutOfRangeException("layerNumber");
                // The rejected value and the allowed range text, built as "1..12", travel in the
                // exception's Data dictionary for callers to show.
                e.Data.Add(Daltetia.IO.Providers.Properties.Resources.ExDataItemEntryName2, layerNumber);
                e.Data.Add(Daltetia.IO.Providers.Properties.Resources.ExDataItemEntryName1,
                    string.Format("{0}..{1}",
                        minLayerNumber,
                        maxLayerNumber));
                throw e;
            }

            // input and overlay methods use high byte -> channel number; low byte -> layer number
            short channelLayerNo = (short)((channel.DeviceChannelNo << 8) + layerNumber);

            // For channel 3 and layer 5 the payload is (3 << 8) + 5 = 773, which is 0x0305.
            endpoint.SetState(flusher.ObjectNumber, flusher.MethodNumber, flusher.MethodDataType, 0, channelLayerNo,
                string.Format("ClearOverlay chan:{0} layer:{1} Payload:{2}",
                    channel.DeviceChannelNo, layerNumber, channelLayerNo));
        }
    }
}
