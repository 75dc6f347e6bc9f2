/*
 * Prism event whose string payload asks to show a channel's log series.
 */
using Prism.Events;

namespace Daltetia.TuneDriveModule.Module.Events
    {
    sealed class ShowChannelLogLineSeriesEvent:PubSubEvent<string>
        {
        }
    }
