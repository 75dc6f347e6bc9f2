/*
 * Checks a channel and a layer number, then packs both into one 16-bit value. That value goes to
 * the endpoint's SetState, using the object, method and data-type numbers that the OverlayFlush
 * entity carries. The checks run in this order: a null channel, a channel not in the layout, then
 * a layer outside 1..12. Only input that passes all three reaches the endpoint.
 */
using System;
using System.Linq;
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    internal sealed class FlushModuleLayerCommand
    {       
        const int minLayerNumber = 1;
        const int maxLayerNumber = 12;

        public void Execute(IInputChannel channel,int layerNumber, IDeviceModelLayout Layout,OverlayFlush flusher, IGarsanixEndpoint endpoint)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // The channel must be one of the layout's own input channels. Contains uses the
            // channel type's default equality.
            if (!Layout.InputChannels.ToList().Contains(channel))
            {
                throw new ArgumentException(Resources.ExMsg7, "channel");
            }

            // Both bounds are inclusive, so layers 1 and 12 are accepted and 0 or 13 are rejected.
            if (layerNumber < minLayerNumber || layerNumber > maxLayerNumber)
            {
                var e = new ArgumentOutOfRangeException("layerNumber");
                // The exception's Data carries the rejected layer and the allowed range, formatted
                // as "1..12".
                e.Data.Add(Resources.ExDataItemEntryName2, layerNumber);
                e.Data.Add(Resources.ExDataItemEntryName1, String.Format("{0}..{1}", minLayerNumber, maxLayerNumber));
                throw e;
            }

            
            //chan 0 - 11  , bitshft into upper byte
            //layer 1-12 , can be treated as byte
            var payload = (short)((channel.DeviceChannelNo << 8)+layerNumber);
            // The channel goes in the upper byte and the layer in the lower byte. For example,
            // channel 3 and layer 5 give (3 << 8) + 5 = 773, which is 0x0305.
            endpoint.SetState(flusher.ObjectNumber, flusher.MethodNumber, flusher.MethodDataType, 0, payload, $"ClearOverlay chan:{channel.DeviceChannelNo} layer:{layerNumber} Payload:{payload}");
        }
    }
}
