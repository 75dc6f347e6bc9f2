/*
 * Prism event whose string payload asks to hide a channel's log series.
 */
using Prism.Events;

namespace Daltetia.TuneDriveModule.Module.Events
    {
    sealed class HideChannelLogLineSeriesEvent:PubSubEvent<string>
        {
        }
    }
